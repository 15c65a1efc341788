/*
 * Prints one group as plain lines through the notifier: an optional group title, one line per
 * change, and an optional blank line after. Moved changes get a line with similarity and
 * old-to-new path; all other changes get the short type, the path and the merge text. Each line's
 * data comes from StatusChangeInfoFromChangeInfos, which is given the group's allowed types so
 * merge lookups match the group.
 */
using System;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    internal static class PrintPendingChangesInLegacyFormat
    {
        internal static void Print(
            IPrintablePendingChangesGroup printableGroup,
            string wkPath,
            ICmdNotifier notifier,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSearcher,
            ChangeTypes groupAllowedTypes)
        {
            // With no notifier there is nowhere to write, so nothing is built or printed.
            if (notifier == null)
                return;

            PrintChangesTextInLegacyFormat(
                printableGroup,
                wkPath,
                notifier,
                printerParams,
                mergesSearcher,
                groupAllowedTypes);
        }

        static void PrintChangesTextInLegacyFormat(
            IPrintablePendingChangesGroup printableGroup,
            string wkPath,
            ICmdNotifier notifier,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSeacher,
            ChangeTypes groupAllowedTypes)
        {
            if (printerParams.HasToPrintHeadersInLegacyFormat)
                notifier.NotifyMessage(printableGroup.GetGroupDescription());

            foreach (ChangeInfo change in printableGroup.GetChanges())
            {
                // The check is on the group's concrete type, so any other group class that lists
                // moves would still use the plain line layout.
                if (printableGroup is MovedGroup)
                    PrintMovedChange(
                        change,
                        notifier,
                        wkPath,
                        printerParams,
                        mergesSeacher,
                        groupAllowedTypes);
                else
                    PrintChange(
                        change,
                        notifier,
                        wkPath,
                        printerParams,
                        mergesSeacher,
                        groupAllowedTypes);
            }

            // The trailing blank line separates this group's output from what follows, but only
            // when titles are printed.
            if (printerParams.HasToPrintHeadersInLegacyFormat)
                notifier.NotifyMessage(string.Empty);
        }

        static void PrintChange(
            ChangeInfo change,
            ICmdNotifier notifier,
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSeacher,
            ChangeTypes groupAllowedTypes)
        {
            StatusChangeInfo statusChangeInfo = StatusChangeInfoFromChangeInfos.GetOne(
                change,
                wkPath,
                printerParams,
                mergesSeacher,
                groupAllowedTypes);

            // For a change with short type CH at src/a.cs and merge text " (x)", this writes " CH
            // src/a.cs (x)"; MergesInfo carries its own leading space.
            notifier.NotifyMessage(string.Format(
                " {0} {1}{2}", statusChangeInfo.Type, statusChangeInfo.Path,
                statusChangeInfo.MergesInfo));
        }

        static void PrintMovedChange(
            ChangeInfo change,
            ICmdNotifier notifier,
            string wkPath,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSeacher,
            ChangeTypes groupAllowedTypes)
        {
            StatusChangeInfo statusChangeInfo = StatusChangeInfoFromChangeInfos.GetOneForMoved(
                change,
                wkPath,
                printerParams,
                mergesSeacher,
                groupAllowedTypes);

            // The 0% format scales by 100, so a SimilarityPerUnit of 0.5 prints as 50%, even for
            // recorded moves whose Similarity text is left empty.
            notifier.NotifyMessage(string.Format(
                " {0} {1:0%} {2}",
                statusChangeInfo.Type,
                statusChangeInfo.SimilarityPerUnit,
                statusChangeInfo.PrintableMovedPath));
        }
    }
}
