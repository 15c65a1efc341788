/*
 * Trims out-of-date items and fully-checked directories down to a user's selection, changing the
 * lists in place. For each mount that has a selection, changes and deletes are kept only when
 * their item is selected. Additions are kept when their parent is selected or is a kept added
 * directory. Moves are kept only when both the item and the destination parent qualify, and a move
 * that qualifies on just one side is logged as an error. Mounts with no selection are emptied,
 * except for the additions of a new xlink mount whose xlink addition was kept.
 */
using System.IO;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;


namespace Codice.Client.GameUI.Update
{
    public static class PartialUpdateFilter
    {
        /// <summary>
        /// A null cache leaves the list unchanged. Otherwise, entries whose mount and item are not
        /// selected are removed, walking backwards so RemoveAt never shifts entries that have not
        /// been checked yet.
        /// </summary>
        public static void FilterFullyCheckedDirectories(
            List<FullyCheckedDirectory> fullyCheckedDirectories,
            SelectedItemsCache selectedItems)
        {
            if (selectedItems == null)
                return;

            for (int i = fullyCheckedDirectories.Count - 1; i >= 0; i--)
            {
                FullyCheckedDirectory fcd = fullyCheckedDirectories[i];

                if (selectedItems.IsSelected(fcd.MountId, fcd.ItemId))
                    continue;

                fullyCheckedDirectories.RemoveAt(i);
            }
        }

        public static void FilterSelectedOutOfDateItems(
            WorkspaceInfo wkInfo,
            OutOfDateItems outOfDateItems,
            SelectedItemsCache itemsCache,
            List<ErrorMessage> errors)
        {
            foreach (OutOfDateItemsByMount item in outOfDateItems.GetOutOfDateItemsByMountList())
            {
                Dictionary<object, object> selectedItems =
                    itemsCache.GetSelectedItemsByMount(item.Mount.Id);

                // When a mount has no selection, changes, deletes and moves are cleared, and so are
                // additions unless the mount is a new xlink's that came with a kept addition.
                if (selectedItems == null)
                {
                    item.Changed.Clear();
                    item.Deleted.Clear();
                    item.Moved.Clear();

                    if (!IsKeptNewXlinkMount(outOfDateItems, item.Mount.Id))
                        item.Added.Clear();
                    continue;
                }

                FilterOutOfDateItems(
                    wkInfo, item, selectedItems, errors);
            }
        }

        /// <summary>
        /// A parent mount comes before its new xlink mounts in the list, so its additions are
        /// already filtered here.
        /// </summary>
        static bool IsKeptNewXlinkMount(OutOfDateItems outOfDateItems, MountPointId mountId)
        {
            // Finds the parent mount and returns true at the first addition in it that is an xlink
            // whose GUID equals this mount's id.
            foreach (OutOfDateItemsByMount parent in outOfDateItems.GetOutOfDateItemsByMountList())
            {
                if (!parent.Mount.Id.Equals(mountId.Parent))
                    continue;

                foreach (DiffChanged added in parent.Added)
                {
                    DiffXlinkChanged xlink = added as DiffXlinkChanged;
                    if (xlink != null && xlink.Xlink.GUID == mountId.Id)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Changes and deletes are filtered on the selection alone. Additions and moves are
        /// filtered on the widened parent set, which is computed from the additions before they are
        /// trimmed.
        /// </summary>
        static void FilterOutOfDateItems(
            WorkspaceInfo wkInfo,
            OutOfDateItemsByMount diffs,
            Dictionary<object, object> selectedItems,
            List<ErrorMessage> errors)
        {
            FilterDifferences(diffs.Changed, selectedItems);
            FilterDifferences(diffs.Deleted, selectedItems);

            HashSet<long> involvedParentItemIds = GetInvolvedParentItemIds(
                diffs.Added, selectedItems);

            FilterAddDifferences(diffs.Added, involvedParentItemIds);

            FilterMoveDifferences(
                wkInfo,
                diffs.Mount,
                diffs.Moved,
                selectedItems,
                involvedParentItemIds,
                errors);
        }

        /// <summary>
        /// Keeps a difference only when its ItemId is a key of the selection dictionary; the walk
        /// runs backwards for in-place removal.
        /// </summary>
        static void FilterDifferences(
            List<DiffChanged> diffs,
            Dictionary<object, object> selectedItems)
        {
            for (int i = diffs.Count - 1; i >= 0; i--)
            {
                if (selectedItems.ContainsKey(diffs[i].ItemId))
                    continue;

                diffs.RemoveAt(i);
            }
        }

        /// <summary>
        /// An addition survives only when its parent id is in the set, so a selected file whose
        /// parent is neither selected nor a kept new directory is dropped.
        /// </summary>
        static void FilterAddDifferences(
            List<DiffChanged> diffs,
            HashSet<long> addedParentItemIds)
        {
            for (int i = diffs.Count - 1; i >= 0; i--)
            {
                if (addedParentItemIds.Contains(diffs[i].ParentItemId))
                    continue;

                diffs.RemoveAt(i);
            }
        }

        /// <summary>
        /// There are four outcomes: a move qualifying on both sides is kept; one qualifying on
        /// neither side is dropped silently; a selected move with an excluded destination, or an
        /// unselected move into an included destination, is dropped with a matching error. The
        /// destination is reported as the directory of DstPath.
        /// </summary>
        static void FilterMoveDifferences(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            List<DiffMoved> diffs,
            Dictionary<object, object> selectedItems,
            HashSet<long> involvedParentItemIds,
            List<ErrorMessage> errors)
        {
            for (int i = diffs.Count - 1; i >= 0; i--)
            {
                DiffMoved diffMoved = diffs[i];

                bool bIsMoveSelected = selectedItems.ContainsKey(diffMoved.ItemId);

                bool bIsMoveDestinationIncluded =
                    involvedParentItemIds.Contains(diffMoved.DstParentItemId);

                if (bIsMoveSelected && bIsMoveDestinationIncluded)
                    continue;

                diffs.RemoveAt(i);

                if (!bIsMoveSelected && !bIsMoveDestinationIncluded)
                    continue;

                string srcWkPath = GetWorkspacePath(wkInfo, mount, diffMoved.SrcPath);
                string dstWkPath = Path.GetDirectoryName(
                    GetWorkspacePath(wkInfo, mount, diffMoved.DstPath));

                if (bIsMoveSelected)
                {
                    errors.Add(new ErrorMessage(
                        srcWkPath,
                        string.Format(BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MoveIgnoredDestinationWasntSelected),
                            srcWkPath, dstWkPath)));
                    continue;
                }

                errors.Add(new ErrorMessage(
                    srcWkPath,
                    string.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MoveIgnoredSourceWasntSelected),
                        srcWkPath, dstWkPath)));
            }
        }

        /// <summary>
        /// The set starts from the selection keys that are longs, and then grows with added
        /// non-xlink directories whose parent is already in it. For example, with selected id 1 and
        /// added directories A (id 3, parent 2) and B (id 2, parent 1), the first pass queues A and
        /// adds 2. The loop then adds 3, giving {1, 2, 3}.
        /// </summary>
        static HashSet<long> GetInvolvedParentItemIds(
            List<DiffChanged> diffs,
            Dictionary<object, object> selectedItems)
        {
            HashSet<long> result = new HashSet<long>();

            foreach (object key in selectedItems.Keys)
            {
                if (key is long)
                    result.Add((long)key);
            }

            bool bAddedNodeRemoved = false;

            Queue<Difference> remainingDiffs =
                new Queue<Difference>();

            foreach (DiffChanged diff in diffs)
            {
                Difference diffInternal = diff;

                if (!diffInternal.IsDirectory)
                    continue;

                if (diffInternal is DiffXlinkChanged)
                    continue;

                if (result.Contains(diffInternal.ParentItemId))
                {
                    result.Add((long)diffInternal.ItemId);
                    bAddedNodeRemoved = true;
                    continue;
                }

                remainingDiffs.Enqueue(diffInternal);
            }

            // If the first pass added nothing, the set still holds only selection keys, none of
            // which was a parent of a queued diff, so no further match is possible.
            if (!bAddedNodeRemoved)
                return result;

            int nonMatchCountInARow = 0;

            // The loop stops once every queued diff has failed in a row since the last addition.
            // Each match shrinks the queue, so the loop always ends.
            while (nonMatchCountInARow < remainingDiffs.Count)
            {
                Difference diff = remainingDiffs.Dequeue();
                if (result.Contains(diff.ParentItemId))
                {
                    nonMatchCountInARow = 0;

                    result.Add((long)diff.ItemId);
                    continue;
                }

                nonMatchCountInARow++;
                remainingDiffs.Enqueue(diff);
            }

            return result;
        }
        static string GetWorkspacePath(
            WorkspaceInfo wkInfo, MountPointWithPath mount, string cmPath)
        {
            // A null or empty path is returned as is instead of being converted.
            if (cmPath == null || cmPath == string.Empty)
                return cmPath;

            return WorkspacePath.GetWorkspacePathFromCmPath(
                wkInfo.ClientPath,
                cmPath,
                Path.DirectorySeparatorChar);
        }
    }
}
