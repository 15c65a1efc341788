/*
 * Checks what a workspace has loaded before a merge result is applied to it. One method reports
 * whether any delete transformer rule targets an item loaded in the workspace. The other reports
 * whether every item a merge touches is loaded on a given mount: the parents of adds, both parents
 * of moves plus the moved item, changed and deleted items with their parents, both sides of
 * directory conflicts, and the items under resolved writable xlinks, checked recursively. Items
 * the merge itself adds count as loaded through a per-mount cache of their ids. All lookups go
 * through the injected item finder and mount finder; the stored state is never changed after
 * construction.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.Merge;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Merge.Restorer
{
    public class TransformerLoadedChecker
    {
        /// <summary>
        /// The workspace and both finders are kept for use by every check.
        /// </summary>
        public TransformerLoadedChecker(
            WorkspaceInfo wkInfo,
            IWorkspaceItemFinder itemFinder,
            IMountPointFinder mountFinder)
        {
            mWkInfo = wkInfo;
            mItemFinder = itemFinder;
            mMountFinder = mountFinder;
        }

        /// <summary>
        /// Returns true at the first delete rule whose item is loaded. Rules with other
        /// transformations, or without a mount point, are skipped, so an empty list gives false.
        /// </summary>
        public bool AreTransformerDeletedAlreadyLoaded(IList<ExtendedTransformerRule> rules)
        {
            foreach (ExtendedTransformerRule rule in rules)
            {
                if (rule.Rule.Transformation != Transformations.Delete)
                    continue;

                MountPointWithPath mountPoint = mMountFinder.GetMountPoint(rule);

                if (mountPoint == null)
                    continue;

                if (mItemFinder.IsItemLoaded(mWkInfo, mountPoint, rule.ItemId))
                    return true;
            }

            return false;
        }

        public bool AreMergedItemsLoaded(
            MountPointId mountId, MergeResult merges)
        {
            // Used as a set of item ids; the values are always null.
            Dictionary<object, object> addedItems = new Dictionary<object, object>();
            return AreMergedItemsLoaded(mountId, merges, addedItems);
        }

        bool AreMergedItemsLoaded(
            MountPointId mountId,
            MergeResult merges,
            Dictionary<object, object> addedItems)
        {
            // A null or empty merge result counts as loaded.
            if (IsEmptyMerge(merges))
                return true;

            // The cache is filled before any check, so an item whose parent this merge adds passes
            // without asking the finder. For example, if the merge adds directory D and file D/f,
            // D's id is cached and f's parent check succeeds.
            CachedAddedItemsOnMerge(merges, addedItems);

            foreach (DiffChanged add in merges.ResultConflicts.AddsToApply)
            {
                if (!IsAddedItemLoaded(mountId, add, addedItems))
                    return false;
            }

            foreach (DiffChanged add in merges.ResultConflicts.AddDependencies)
            {
                if (!IsAddedItemLoaded(mountId, add, addedItems))
                    return false;
            }

            foreach (DiffMoved move in merges.ResultConflicts.MovesToApply)
            {
                if (!IsMovedItemLoaded(mountId, move, addedItems))
                    return false;
            }

            foreach (DiffMoved move in merges.ResultConflicts.MoveDependencies)
            {
                if (!IsMovedItemLoaded(mountId, move, addedItems))
                    return false;
            }

            foreach (DiffChanged change in merges.ResultConflicts.FSProtectionsToApply)
            {
                if (!IsChangedItemLoaded(mountId, change, addedItems))
                    return false;
            }

            foreach (DiffChanged del in merges.ResultConflicts.DeletesToApply)
            {
                if (!IsChangedItemLoaded(mountId, del, addedItems))
                    return false;
            }

            // For files modified on the source, the source difference is checked; for file
            // conflicts below, the destination difference is checked.
            foreach (FileConflict conflict in merges.ResultConflicts.FilesModifiedOnSource)
            {
                if (!IsChangedItemLoaded(mountId, conflict.Src, addedItems))
                    return false;
            }

            foreach (FileConflict conflict in merges.ResultConflicts.FileConflicts)
            {
                if (!IsChangedItemLoaded(mountId, conflict.Dst, addedItems))
                    return false;
            }

            // Both the source and destination sides of each directory conflict must be loaded.
            foreach (DirectoryConflict conflict in merges.ResultConflicts.GetAllDirectoryConflictsWithoutXlinkConflicts())
            {
                if (!IsDirectoryContlictItemLoaded(mountId, conflict, addedItems))
                    return false;
            }

            foreach (DirectoryConflict conflict in merges.ResultConflicts.ReadonlyXlinkConflicts)
            {
                if (!IsDirectoryContlictItemLoaded(mountId, conflict, addedItems))
                    return false;
            }

            foreach (ClientWritableXlinkConflict conflict in merges.ResultConflicts.WritableXlinkConflicts)
            {
                // Unresolved writable xlinks are skipped and do not block the result.
                if (!conflict.IsResolved())
                    continue;

                if (!IsXlinkMergedItemsLoaded(mountId, conflict, addedItems))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Caches the ids of adds, add dependencies, and directory conflicts whose source side is
        /// Added. Moved items are not cached.
        /// </summary>
        void CachedAddedItemsOnMerge(
            MergeResult merges,
            Dictionary<object, object> addedItems)
        {
            foreach (DiffChanged add in merges.ResultConflicts.AddsToApply)
            {
                addedItems[add.ItemId] = null;
            }

            foreach (DiffChanged add in merges.ResultConflicts.AddDependencies)
            {
                addedItems[add.ItemId] = null;
            }

            foreach (DirectoryConflict conflict in merges.ResultConflicts.GetAllDirectoryConflictsWithoutXlinkConflicts())
            {
                if (conflict.SrcDiff.Status == Difference.DiffNodeStatus.Added)
                    addedItems[conflict.SrcDiff.ItemId] = null;
            }
        }

        /// <summary>
        /// The xlink's parent must always be loaded. A copy-merge that adds the xlink needs nothing
        /// more. Otherwise the xlink item itself must be loaded, and then its merge is checked
        /// under the xlink's mount id, preferring the subset result when one is set. A new cache is
        /// used, so ids added at the parent level do not count inside the xlink.
        /// </summary>
        bool IsXlinkMergedItemsLoaded(
            MountPointId mountId,
            ClientWritableXlinkConflict conflict,
            Dictionary<object, object> addedItems)
        {
            if (!IsItemLoaded(mountId, conflict.Src.ParentItemId, addedItems))
                return false;

            if (conflict.IsCopyMerge && conflict.Src.Status == Difference.DiffNodeStatus.Added)
                return true;

            if (!IsItemLoaded(mountId, conflict.Src.ItemId, addedItems))
                return false;

            MountPointId xlinkMountId = XlinkMountPointBuilder
                .BuildXlinkMountPointId(conflict, mountId);

            MergeResult mergeResult = conflict.XlinkMergeSubSetResult == null
                ? conflict.XlinkMergeResult : conflict.XlinkMergeSubSetResult;

            Dictionary<object, object> xlinkAddedItems = new Dictionary<object, object>();
            return AreMergedItemsLoaded(xlinkMountId, mergeResult, xlinkAddedItems);
        }

        bool IsDirectoryContlictItemLoaded(
            MountPointId mountId, DirectoryConflict conflict,
            Dictionary<object, object> addedItems)
        {
            if (!IsDifferenceItemLoaded(mountId, conflict.SrcDiff, addedItems))
                return false;

            return IsDifferenceItemLoaded(mountId, conflict.DstDiff, addedItems);
        }

        /// <summary>
        /// Dispatches on the difference status: Added checks only the parent, Deleted and Changed
        /// check the item and its parent, and Moved checks both parents and the item. Any other
        /// status throws NotSupportedException.
        /// </summary>
        bool IsDifferenceItemLoaded(
            MountPointId mountId, Difference diff,
            Dictionary<object, object> addedItems)
        {
            switch (diff.Status)
            {
                case Difference.DiffNodeStatus.Added:
                    return IsAddedItemLoaded(mountId, diff, addedItems);

                case Difference.DiffNodeStatus.Deleted:
                case Difference.DiffNodeStatus.Changed:
                    return IsChangedItemLoaded(mountId, diff, addedItems);

                case Difference.DiffNodeStatus.Moved:
                    return IsMovedItemLoaded(mountId, (DiffMoved)diff, addedItems);
            }
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The parent is checked first; the item is checked only if the parent is loaded.
        /// </summary>
        bool IsChangedItemLoaded(
            MountPointId mountId, Difference diff,
            Dictionary<object, object> addedItems)
        {
            if (!IsItemLoaded(mountId, diff.ParentItemId, addedItems))
                return false;

            return IsItemLoaded(mountId, diff.ItemId, addedItems);
        }

        /// <summary>
        /// For an add, only the parent needs to be loaded.
        /// </summary>
        bool IsAddedItemLoaded(
            MountPointId mountId, Difference add,
            Dictionary<object, object> addedItems)
        {
            return IsItemLoaded(mountId, add.ParentItemId, addedItems);
        }

        /// <summary>
        /// The source parent, the destination parent and the moved item must all be loaded, checked
        /// in that order.
        /// </summary>
        bool IsMovedItemLoaded(
            MountPointId mountId, DiffMoved mv,
            Dictionary<object, object> addedItems)
        {
            if (!IsItemLoaded(mountId, mv.SrcParentItemId, addedItems))
                return false;

            if (!IsItemLoaded(mountId, mv.DstParentItemId, addedItems))
                return false;

            return IsItemLoaded(mountId, mv.ItemId, addedItems);
        }

        /// <summary>
        /// Ids added by the merge at this mount level count as loaded without asking the finder.
        /// </summary>
        bool IsItemLoaded(
            MountPointId mountId,
            object itemId,
            Dictionary<object, object> addedItems)
        {
            if (addedItems.ContainsKey(itemId))
                return true;

            return mItemFinder.IsItemLoadedOnMountId(mWkInfo, mountId, itemId);
        }

        /// <summary>
        /// A null result, null conflicts, or conflicts reporting IsEmpty all count as an empty
        /// merge.
        /// </summary>
        static bool IsEmptyMerge(MergeResult merges)
        {
            return merges == null
                || merges.ResultConflicts == null
                || merges.ResultConflicts.IsEmpty();
        }

        WorkspaceInfo mWkInfo;
        IWorkspaceItemFinder mItemFinder;
        IMountPointFinder mMountFinder;
    }
}
