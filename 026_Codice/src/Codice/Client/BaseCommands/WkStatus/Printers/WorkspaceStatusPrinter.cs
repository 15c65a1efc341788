/*
 * Two interchangeable IWorkspaceStatusPrinter implementations render a WorkspaceStatusOutput
 * through an ICmdNotifier. Both print the status header, then a separator when status and changes
 * are shown together, then the changes, then a performance warning when the threshold check on the
 * status result is not Ok. The table printer also lists pending merge links and prints each
 * non-empty change group as a table followed by a separator. The legacy printer instead offers a
 * one-line-per-change machine-readable form, a paths-only short form, and a grouped legacy layout.
 * When changelists exist, both print changes per changelist rather than the flat result list.
 */
using System.Collections.Generic;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.BaseCommands.Changelist;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    /// <summary>
    /// Options read by the printers and passed on to the shared print helpers; every flag defaults
    /// to false. Here IsMachineReadable and IsShortOutputFormat choose the legacy printer's path.
    /// IsShortOutputFormat also suppresses the performance warning in both printers.
    /// </summary>
    public class WorkspaceStatusPrinterParams
    {
        internal bool IsMachineReadable = false;
        internal bool HasToPrintHeadersInLegacyFormat = false;
        internal bool IsShortOutputFormat = false;
        public bool HasToForcePrintWkRootRelativePaths = false;
        internal bool HasToForcePrintFullPaths = false;
        public bool NewHeader = false;
        internal bool LegacyTableFormat = false;
        internal bool PrettyFormat = false;
        internal bool CheckedForChanged = false;
    }

    public class WorkspaceStatusPrinter : IWorkspaceStatusPrinter
    {
        public WorkspaceStatusPrinter(
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier)
        {
            mWkPath = wkPath;
            mPrinterParams = printerParams;
            mNotifier = notifier;
        }

        /// <summary>
        /// Order matters: header, optional separator, pending merge links, change tables, then the
        /// performance warning, which the short format omits.
        /// </summary>
        void IWorkspaceStatusPrinter.PrintOutput(WorkspaceStatusOutput output)
        {
            PrintStatusHeader.Print(output, mPrinterParams, mNotifier);

            if (output.PrintStatusAndChanges)
                PrintSeparator.Print(mNotifier);

            // Runs before the changes so merge links appear above the tables.
            PrintPendingMergeLinks(output.PendingMergeLinks, mNotifier);

            PrintChanges(output, mPrinterParams, mNotifier, mWkPath);

            if (mPrinterParams.IsShortOutputFormat)
                return;

            PerformanceThreshold.StatusThreshold threshold =
                PerformanceThreshold.GetPerformanceThresholdForStatus(output.StatusResult);

            if (threshold != PerformanceThreshold.StatusThreshold.Ok)
            {
                PrintPerformanceThresholdInformation.Print(
                    threshold, output.StatusResult, mNotifier);
            }
        }

        static void PrintPendingMergeLinks(
            IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks,
            ICmdNotifier notifier)
        {
            // A null or empty map prints nothing, not even the title or the closing separator.
            if (pendingMergeLinks == null || pendingMergeLinks.Count == 0)
                return;

            notifier.NotifyRawMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.PendingMergeLinks));

            // Each link is printed with the repository spec of its own mount point, so links from
            // different mounted repositories resolve against their own repository.
            foreach (KeyValuePair<MountPoint, IList<PendingMergeLink>> rep in pendingMergeLinks)
            {
                foreach (PendingMergeLink pendingMergeLink in rep.Value)
                {
                    notifier.NotifyRawMessage(PendingMergeLinkPrinter.GetText(rep.Key.RepSpec, pendingMergeLink));
                }
            }

            PrintSeparator.Print(notifier);
        }

        static void PrintChanges(
            WorkspaceStatusOutput output,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier,
            string wkPath)
        {
            // A missing result or change list prints no changes at all, even when changelists are
            // set.
            if (output.StatusResult == null || output.StatusResult.Changes == null)
                return;

            // Without changelists, all changes go into one set of grouped tables. With
            // changelists, only the changes each changelist holds are printed, each after its
            // header.
            if (output.ChangeLists == null || output.ChangeLists.Count == 0)
            {
                PrintGroupedChangesTable(output.StatusResult.Changes,
                    output.ChangesMergeSearcher,
                    printerParams,
                    notifier,
                    wkPath);
                return;
            }

            foreach (ChangeList changelist in output.ChangeLists)
            {
                PrintChangeListHeader.Print(changelist, notifier);

                PrintGroupedChangesTable(changelist.Changes,
                    output.ChangesMergeSearcher,
                    printerParams,
                    notifier,
                    wkPath);
            }
        }

        static void PrintGroupedChangesTable(
            IList<ChangeInfo> changes,
            ChangesMergesSearcher mergesSearcher,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier,
            string wkPath)
        {
            List<IPrintablePendingChangesGroup> groups =
                CreatePendingChangesGroupsFromListOfChanges.Create(changes);

            // Empty groups are skipped so that no empty header or separator is printed
            foreach (IPrintablePendingChangesGroup group in groups)
            {
                if (group.IsEmpty())
                    continue;

                PrintPendingChangesInTableFormat.PrintTable(
                    group,
                    wkPath,
                    notifier,
                    printerParams,
                    mergesSearcher,
                    group.GetAllowedChangeTypesInThisGroup());

                // Every printed group is followed by a separator, so the last table also ends with
                // one.
                PrintSeparator.Print(notifier);
            }
        }

        readonly ICmdNotifier mNotifier;
        readonly WorkspaceStatusPrinterParams mPrinterParams;
        readonly string mWkPath;
    }

    public class LegacyFormatWorkspaceStatusPrinter : IWorkspaceStatusPrinter
    {
        public LegacyFormatWorkspaceStatusPrinter(
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier)
        {
            mWkPath = wkPath;
            mPrinterParams = printerParams;
            mNotifier = notifier;
        }

        /// <summary>
        /// Follows the same sequence as the table printer but without pending merge links.
        /// Machine-readable output also skips the performance warning, so only header and change
        /// lines are emitted.
        /// </summary>
        void IWorkspaceStatusPrinter.PrintOutput(WorkspaceStatusOutput output)
        {
            PrintStatusHeader.Print(output, mPrinterParams, mNotifier);

            if (output.PrintStatusAndChanges)
                PrintSeparator.Print(mNotifier);

            PrintChanges(output, mNotifier, mPrinterParams, mWkPath);

            if (mPrinterParams.IsMachineReadable || mPrinterParams.IsShortOutputFormat)
                return;

            PerformanceThreshold.StatusThreshold threshold =
                PerformanceThreshold.GetPerformanceThresholdForStatus(output.StatusResult);

            if (threshold != PerformanceThreshold.StatusThreshold.Ok)
            {
                PrintPerformanceThresholdInformation.Print(
                    threshold, output.StatusResult, mNotifier);
            }
        }

        static void PrintChanges(
            WorkspaceStatusOutput output,
            ICmdNotifier notifier,
            WorkspaceStatusPrinterParams printerParams,
            string wkPath)
        {
            if (output.StatusResult == null || output.StatusResult.Changes == null)
                return;

            // Machine-readable mode ignores the short format flag and prints changelist headers
            // through PrintChangeListHeader. Human-readable mode instead uses the "Changelist:"
            // line built further down.
            if (printerParams.IsMachineReadable)
            {
                if (output.ChangeLists != null && output.ChangeLists.Count > 0)
                {
                    foreach (ChangeList changelist in output.ChangeLists)
                    {
                        PrintChangeListHeader.Print(changelist, notifier);
                        PrintMachineReadableChanges(
                            changelist.Changes,
                            output.ChangesMergeSearcher,
                            notifier);
                    }
                    return;
                }

                PrintMachineReadableChanges(
                  output.StatusResult.Changes,
                  output.ChangesMergeSearcher,
                  notifier);
                return;
            }

            if (output.ChangeLists == null || output.ChangeLists.Count == 0)
            {
                PrintHumanReadableChangesInLegacyFormat(
                    output.StatusResult.Changes, output.ChangesMergeSearcher, printerParams,
                    notifier, wkPath);
                return;
            }

            foreach (ChangeList changelist in output.ChangeLists)
            {
                // The short format prints bare paths, so the changelist header is left out.
                if (!printerParams.IsShortOutputFormat)
                {
                    PrintLegacyChangeListHeader(changelist.ChangeListInfo, notifier);
                }

                PrintHumanReadableChangesInLegacyFormat(
                    changelist.Changes,
                    output.ChangesMergeSearcher, printerParams,
                    notifier, wkPath);
            }
        }

        static void PrintGroupedChangesInLegacyFormat(IList<ChangeInfo> changes,
            ChangesMergesSearcher mergesSearcher,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier,
            string wkPath)
        {
            List<IPrintablePendingChangesGroup> groups =
                CreatePendingChangesGroupsFromListOfChanges.Create(changes);

            // Unlike the table printer, no separator line follows each group here.
            foreach (IPrintablePendingChangesGroup group in groups)
            {
                if (group.IsEmpty())
                    continue;

                PrintPendingChangesInLegacyFormat.Print(
                    group,
                    wkPath,
                    notifier,
                    printerParams,
                    mergesSearcher,
                    group.GetAllowedChangeTypesInThisGroup());
            }
        }

        static void PrintLegacyChangeListHeader(
            ChangeListInfo clistInfo,
            ICmdNotifier notifier)
        {
            if (clistInfo == null)
                return;

            // Produces "Changelist: name (description)", or "Changelist: name" when the
            // description is null or empty.
            notifier.NotifyMessage(
                string.Format("Changelist: {0}", GetChangeListHeader(clistInfo)));
        }

        static string GetChangeListHeader(ChangeListInfo clistInfo)
        {
            string description = string.IsNullOrEmpty(clistInfo.Description) ?
                string.Empty : string.Format(" ({0})", clistInfo.Description);

            return string.Format("{0}{1}", clistInfo.Name, description);
        }

        static void PrintHumanReadableChangesInLegacyFormat(IList<ChangeInfo> changes,
            ChangesMergesSearcher mergesSearcher,
            WorkspaceStatusPrinterParams printerParams,
            ICmdNotifier notifier,
            string wkPath)
        {
            if (printerParams.IsShortOutputFormat)
            {
                PrintPathsOnly(changes, notifier);
                return;
            }

            PrintGroupedChangesInLegacyFormat(
                changes, mergesSearcher, printerParams, notifier, wkPath);
        }

        static void PrintMachineReadableChanges(IList<ChangeInfo> changes,
            ChangesMergesSearcher mergesSearcher, ICmdNotifier notifier)
        {
            foreach (ChangeInfo csChange in changes)
            {
                notifier.NotifyRawMessage(string.Empty, GetRawFieldForChange(csChange, mergesSearcher));
            }
        }

        static object[] GetRawFieldForChange(ChangeInfo change, ChangesMergesSearcher mergesSearcher)
        {
            List<object> fields = new List<object>();

            // Fields in order: the short type codes; similarity and old path, only for moved or
            // locally moved changes; the path and directory flag; and merges info, only when a
            // searcher exists. A line therefore holds three to six fields. The "0.##%" format
            // scales by 100, so a similarity of 0.875 prints as "87.5%" and 1 as "100%".
            fields.Add(WorkspaceStatusConstants.GetShortTypesStr(change.ChangeTypes));

            if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, 
                ChangeTypes.LocallyMoved | ChangeTypes.Moved))
            {
                fields.Add(change.SimilarityPerUnit.ToString("0.##%"));
                fields.Add(change.OldPath);
            }

            fields.Add(change.Path);
            fields.Add(change.IsDirectory);

            if (mergesSearcher == null)
            {
                return fields.ToArray();
            }

            fields.Add(GetMergesInfo(change, mergesSearcher));
            return fields.ToArray();
        }

        static string GetMergesInfo(ChangeInfo change, ChangesMergesSearcher mergesSearcher)
        {
            // A null searcher and an empty or null result both give "NO_MERGES". Otherwise the
            // entries are joined with "+".
            if (mergesSearcher == null)
                return WorkspaceStatusConstants.NO_MERGES;

            string[] pendingMergeLinkInfo = mergesSearcher.GetChangeMergesInfo(change);

            if (pendingMergeLinkInfo == null || pendingMergeLinkInfo.Length == 0)
                return WorkspaceStatusConstants.NO_MERGES;

            return string.Join(
                WorkspaceStatusConstants.MEGES_SEPARATOR,
                pendingMergeLinkInfo);
        }

        /// <summary>
        /// Prints only each change's path, one per line, with no type or group information.
        /// </summary>
        static void PrintPathsOnly(IList<ChangeInfo> changes, ICmdNotifier notifier)
        {
            foreach (ChangeInfo csChange in changes)
            {
                notifier.NotifyMessage(csChange.Path);
            }
        }

        readonly ICmdNotifier mNotifier;
        readonly WorkspaceStatusPrinterParams mPrinterParams;
        readonly string mWkPath;
    }
}
