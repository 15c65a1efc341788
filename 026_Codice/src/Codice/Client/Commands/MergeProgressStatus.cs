/*
 * Two states of merge progress: Processing is 0 and Processed is 1.
 */
namespace Codice.Client.Commands
{
    public enum MergeProgressStatus
    {
        Processing = 0,
        Processed = 1
    }
}
