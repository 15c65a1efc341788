using Codice.Client.Commands;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Prints what a fast update applied (one line a difference: status and path), its report
    /// lines and, when they were taken, its timings. Silent mode prints the report lines only.
    /// </summary>
    internal class FastUpdatePrinter
    {
        internal FastUpdatePrinter(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        internal void PrintResults(FastUpdateResult result, bool bIsSilent)
        {
            if (result == null || mNotifier == null)
                return;

            foreach (ReportLine line in result.GetMessages())
                mNotifier.NotifyMessage(string.Format("{0}: {1}", line.ItemPath, line.Message));

            if (bIsSilent)
                return;

            foreach (Difference difference in
                FastUpdateApplierResultDifferencesWalker.GetAllDifferences(result.ApplierResult))
            {
                mNotifier.NotifyMessage(string.Format("{0} {1}", difference.Status, difference.Path));
            }

            if (result.Stats == null)
                return;

            string stats = result.Stats.ToString();
            if (!string.IsNullOrEmpty(stats))
                mNotifier.NotifyMessage(stats);
        }

        readonly ICmdNotifier mNotifier;
    }
}
