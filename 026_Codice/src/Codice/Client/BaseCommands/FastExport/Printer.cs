using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.FastExport
{
    /// <summary>
    /// Prints exported changesets through a FileWriter; PrintDiffs hands each difference to the
    /// method of its status.
    /// </summary>
    internal abstract class Printer
    {
        public abstract void Print(
            FastExportCmdImpl.FastExportChangeset csInfo,
            FastExportCmdImpl.FastExportChangeset parentCsInfo,
            List<FastExportCmdImpl.Merge> merges,
            List<Difference> diffs);

        public abstract void PrintLabelHeader(
            MarkerInfo label, FastExportCmdImpl.ChangesetList changesets);

        protected abstract void PrintDeleted(Difference delete);
        protected abstract void PrintMoved(DiffMoved moved);
        protected abstract void PrintAdded(Difference node);
        protected abstract void PrintChanged(Difference node);
        protected abstract void PrintLoaded(Difference node);

        /// <summary>
        /// A changed difference whose content did not change (only its protection or its
        /// revision was loaded again) is printed as loaded.
        /// </summary>
        protected void PrintDiffs(
            FastExportCmdImpl.FastExportChangeset csInfo, List<Difference> diffs)
        {
            foreach (Difference diff in diffs)
            {
                switch (diff.Status)
                {
                    case Difference.DiffNodeStatus.Added:
                        PrintAdded(diff);
                        break;
                    case Difference.DiffNodeStatus.Deleted:
                        PrintDeleted(diff);
                        break;
                    case Difference.DiffNodeStatus.Moved:
                        PrintMoved((DiffMoved)diff);
                        break;
                    case Difference.DiffNodeStatus.Changed:
                        if (diff.IsContentChanged)
                            PrintChanged(diff);
                        else
                            PrintLoaded(diff);
                        break;
                }
            }
        }

        protected FileWriter mWriter;
    }
}
