/*
 * Splits a workspace change list into modified, removed, moved and added groups, and then flattens
 * the groups that have content into printable status rows. Each group is built from the same full
 * change list, the workspace path and the merges searcher. GetPrintableChanges takes its groups
 * from GetChangedGroups, so rows come out in that order: modified first and added last.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands
{
    internal class ChangesGrouper
    {
        internal static List<ChangedGroup> GetChangedGroups(
            IList<ChangeInfo> changes,
            ChangesMergesSearcher mergesSearcher,
            string wkPath)
        {
            return new List<ChangedGroup>()
            {
                new ModifiedGroup(changes, wkPath, mergesSearcher),
                new RemovedGroup(changes, wkPath, mergesSearcher),
                new MovedGroup(changes, wkPath, mergesSearcher),
                new AddedGroup(changes, wkPath, mergesSearcher),
            };
        }

        internal static IList<StatusChangeInfo> GetPrintableChanges(
            IList<ChangeInfo> changes,
            ChangesMergesSearcher mergeSearcher,
            string wkPath,
            WorkspaceStatusPrinterParams printerParams)
        {
            List<StatusChangeInfo> result = new List<StatusChangeInfo>();
            List<ChangedGroup> groups = GetChangedGroups(changes, mergeSearcher, wkPath);

            foreach (ChangedGroup group in groups)
            {
                // An empty group adds no rows and is skipped.
                if (group.IsEmpty)
                    continue;

                result.AddRange(group.FillPrintableChanges(printerParams));
            }

            return result;
        }
    }
}
