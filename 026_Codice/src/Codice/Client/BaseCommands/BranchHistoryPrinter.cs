using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Prints the merges of a branch's history, one a line: the source and the destination
    /// changeset. The machine readable form separates them with a tab.
    /// </summary>
    internal class BranchHistoryPrinter
    {
        internal BranchHistoryPrinter(
            ICmdNotifier notifier,
            BranchHistory history,
            RepositorySpec repSpec,
            string dateFormat,
            bool bMachineReadable)
        {
            mNotifier = notifier;
            mHistory = history;
            mRepSpec = repSpec;
            mbMachineReadable = bMachineReadable;
        }

        internal void PrintResults()
        {
            foreach (MergeLink link in mHistory.MergeLinks)
            {
                mNotifier.NotifyMessage(mbMachineReadable ?
                    string.Format("{0}\t{1}", link.SrcCsetId, link.DstCsetId) :
                    string.Format("cs:{0}@{2} -> cs:{1}@{2}",
                        link.SrcCsetId, link.DstCsetId, mRepSpec));
            }
        }

        readonly ICmdNotifier mNotifier;
        readonly BranchHistory mHistory;
        readonly RepositorySpec mRepSpec;
        readonly bool mbMachineReadable;
    }
}
