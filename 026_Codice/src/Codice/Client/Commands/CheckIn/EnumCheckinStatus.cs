/*
 * Stages a checkin operation can report. The implicit values rise from 0 for eciPreStart to 8 for
 * eciFinished.
 */
namespace Codice.Client.Commands.CheckIn
{
    public enum EnumCheckinStatus
    {
        eciPreStart,
        eciStarting,
        eciGeneratingData,
        eciValidating,
        eciUploading,
        eciConfirming,
        eciRestoringFilePermissions,
        eciCancelling,
        eciFinished
    }
}
