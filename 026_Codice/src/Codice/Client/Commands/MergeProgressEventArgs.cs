/*
 * Progress event carrying the current file conflict, a status and a current-of-total count.
 */
using Codice.CM.Common.Merge;

namespace Codice.Client.Commands
{
    public class MergeProgressEventArgs : ProgressEventArgs
    {
        public FileConflict FileConflict = null;
        public MergeProgressStatus Status;

        public int Current;
        public int Total;
    }
}
