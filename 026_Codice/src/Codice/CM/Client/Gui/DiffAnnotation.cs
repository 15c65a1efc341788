/*
 * Byte values 0 to 2 that say whether a change happened outside a diff, inside a diff, or during
 * merge resolution.
 */
namespace Codice.CM.Client.Gui
{
    public enum DiffAnnotation : byte
    {
        ChangedOutsideDiff = 0,
        ChangedInsideDiff = 1,
        ChangedDuringMergeResolution = 2
    }
}
