/*
 * Unloads items that a merge adds to the workspace when their cm paths match the cloaked rules,
 * within the given mount and within every resolved writable xlink merge below it. Added items are
 * collected from unresolved directory conflicts whose source side is an add, together with the add
 * dependencies and the adds to apply. Only items already loaded in the mount are considered. The
 * same cloaked filter is passed down the recursion.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.Client.Commands.Matcher;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    public static class UnloadCloaked
    {
        public static void ForItemsAddedOnMerge(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeTreeResult merges,
            List<string> cloakedRules,
            IWorkspaceTreeHandler wkTreeHandler,
            IOperationsHandler operationsHandler)
        {
            // The filter is built once and reused for every nested xlink mount.
            Filter cloakedFilter = BuildCloakedFilter(cloakedRules);
            UnloadAddedOnMount(
                wkInfo, mount, merges, cloakedFilter, wkTreeHandler, operationsHandler);
        }

        static void UnloadAddedOnMount(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            MergeTreeResult merges,
            Filter cloakedFilter,
            IWorkspaceTreeHandler wkTreeHandler,
            IOperationsHandler operationsHandler)
        {
            // Only conflicts without a destination resolution and with an added source count.
            List<Difference> addedOnConflicts = FindAddedOnConflicts(
                merges.GetAllDirectoryConflictsWithoutXlinkConflicts());

            addedOnConflicts.AddRange(merges.AddDependencies.Cast<Difference>());
            addedOnConflicts.AddRange(merges.AddsToApply.Cast<Difference>());

            if (addedOnConflicts.Count == 0)
                return;

            // A mount that is not present in the workspace tree is skipped, and so are its nested
            // xlinks.
            if (wkTreeHandler.GetMountPointFromId(wkInfo, mount.Id, false) == null)
                return;

            IDictionary loadedItems = wkTreeHandler.GetLoadedItems(wkInfo, mount);

            foreach (Difference addedOnConflict in addedOnConflicts)
            {
                if (addedOnConflict.RevInfo == null)
                    continue;

                // Items the merge did not load here have nothing to unload.
                if (!loadedItems.Contains(addedOnConflict.RevInfo.ItemId))
                    continue;

                string cmPath = wkTreeHandler.GetItemCmPath(
                    wkInfo, mount, addedOnConflict.RevInfo.ItemId);

                if (!PathMatcher.Match(cloakedFilter, cmPath))
                    continue;

                operationsHandler.OpUnloadItem(WorkspacePath.GetWorkspacePathFromCmPath(
                    wkInfo.ClientPath, cmPath, System.IO.Path.DirectorySeparatorChar));

                // Unloading a directory can drop many items at once, so the loaded map is read
                // again. A file only needs its own entry removed.
                if (addedOnConflict.IsDirectory)
                    loadedItems = wkTreeHandler.GetLoadedItems(wkInfo, mount);
                else
                    loadedItems.Remove(addedOnConflict.ItemId);
            }

            // Nested xlink merges are only processed after this mount's own adds.
            if (merges.WritableXlinkConflicts.Count == 0)
                return;

            WorkspaceNodeFinder finder = MergePathResolverBuilder.BuildWorkspaceNodeFinder(
                wkInfo, mount, wkTreeHandler);
            MergePathResolver resolver = MergePathResolverBuilder.BuildPathResolver(
                mount, finder);

            foreach (ClientWritableXlinkConflict writableXlinkConflict in merges.WritableXlinkConflicts)
            {
                // Unresolved conflicts and merges without conflicts add nothing to unload.
                if (!writableXlinkConflict.IsResolved())
                    continue;

                if (writableXlinkConflict.XlinkMergeResult == null ||
                    writableXlinkConflict.XlinkMergeResult.ResultConflicts == null ||
                    writableXlinkConflict.XlinkMergeResult.ResultConflicts.IsEmpty())
                    continue;

                MountPointWithPath xlinkMount = XlinkMountPointBuilder.
                    BuildXlinkMountPointWithClientPath(
                        writableXlinkConflict, mount.Mount, resolver);

                UnloadAddedOnMount(
                    wkInfo,
                    xlinkMount,
                    writableXlinkConflict.XlinkMergeResult.ResultConflicts,
                    cloakedFilter,
                    wkTreeHandler,
                    operationsHandler);
            }
        }

        /// <summary>
        /// Returns the source differences of directory conflicts that have a source side, have no
        /// destination resolution, and have the status Added.
        /// </summary>
        static List<Difference> FindAddedOnConflicts(
            ArrayList dirConflicts)
        {
            List<Difference> diffs = new List<Difference>();

            foreach (DirectoryConflict dirConflict in dirConflicts)
            {
                if (dirConflict.SrcDiff == null)
                    continue;

                if (dirConflict.HasDestinationResolution())
                    continue;

                if (dirConflict.SrcDiff.Status != Difference.DiffNodeStatus.Added)
                    continue;

                diffs.Add(dirConflict.SrcDiff);
            }

            return diffs;
        }

        /// <summary>
        /// Builds a filter from each cloaked rule, using PathHelper's comparer and comparison and
        /// its case-insensitivity flag. An empty rule list yields a filter with no rules.
        /// </summary>
        static Filter BuildCloakedFilter(List<string> cloakedRules)
        {
            Filter result = new Filter(
                PathHelper.GetPathComparer(),
                PathHelper.GetPathComparison(),
                PathHelper.IsCaseInsensitiveFs());

            foreach (string rule in cloakedRules)
                result.AddRule(rule);

            return result;
        }
    }
}
