/*
 * Finds which pending merge links must be undone together with an undo of the given paths, grouped
 * by mount point. After early exits for empty input or a recursive undo of "/", GetItemsUncoStatus
 * walks the changed tree and sorts every item of every mount into Unco, Structure or Pending. If
 * no mount has pending items, every merge is returned. Otherwise the merges are sorted deepest
 * mount first and each is tested. A merge whose mount is an xlink marks its parent xlinks as Unco,
 * and that marking changes how merges on shallower mounts are judged later. A merge touching both
 * undone and pending items throws CannotPerformPartialUndoException.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.CM.Common.Merge;
using Codice.CM.WorkspaceServer.DataStore.Merge;

namespace Codice.Client.BaseCommands
{
    public static class UncoInvolvedMergesFinder
    {
        /// <summary>
        /// Decides whether a checked-out xlinked directory counts as edited; a true answer makes it
        /// Pending instead of Structure.
        /// </summary>
        public interface IXlinkEditionChecker
        {
            bool IsXlinkEdited(TreeChangedNode xlinkChg);
        }

        /// <summary>
        /// Note that mergeChanges may be sorted in place when the merges must be checked one by
        /// one.
        /// </summary>
        public static Dictionary<MountPointId, List<PendingMergeLink>> GetUncoInvolvedMerges(
            IList<string> uncoCmPaths,
            TreeChangedNode chgTree,
            bool bIsRecursive,
            List<MergeChangesInfo> mergeChanges,
            IXlinkEditionChecker xlinkEditionChecker)
        {
            if (uncoCmPaths == null || uncoCmPaths.Count == 0)
                return new Dictionary<MountPointId, List<PendingMergeLink>>(0);

            if (mergeChanges.Count == 0)
                return new Dictionary<MountPointId, List<PendingMergeLink>>(0);

            // Index for path lookups under the platform path comparer; only the keys matter,
            // values stay null.
            Dictionary<string, object> indexedUncoPaths = BuildIndexedUncoPaths(uncoCmPaths);

            // A recursive undo of the workspace root covers every item, so every merge is involved
            // without walking the tree.
            if (bIsRecursive && indexedUncoPaths.ContainsKey("/"))
                return GetAllPendingMergeLinks(mergeChanges);

            Dictionary<MountPointId, MountUncoInfo> uncoInfoByMount =
                GetItemsUncoStatus(
                    chgTree, indexedUncoPaths, bIsRecursive, xlinkEditionChecker);

            // When no mount has pending items, nothing will stay changed after the undo, so every
            // merge is involved.
            if (IsFullUnco(uncoInfoByMount))
                return GetAllPendingMergeLinks(mergeChanges);

            return GetInvolvedMerges(mergeChanges, uncoInfoByMount);
        }

        /// <summary>
        /// Duplicate paths, as judged by the path comparer, collapse into a single key.
        /// </summary>
        static Dictionary<string, object> BuildIndexedUncoPaths(IList<string> uncoCmPaths)
        {
            Dictionary<string, object> result =
                new Dictionary<string, object>(uncoCmPaths.Count, PathHelper.GetPathComparer());
            foreach (string path in uncoCmPaths)
                result[path] = null;

            return result;
        }

        /// <summary>
        /// Groups every merge link by its mount id, keeping the input order within each mount.
        /// </summary>
        static Dictionary<MountPointId, List<PendingMergeLink>> GetAllPendingMergeLinks(
            IList<MergeChangesInfo> merges)
        {
            Dictionary<MountPointId, List<PendingMergeLink>> result =
                new Dictionary<MountPointId, List<PendingMergeLink>>();

            List<PendingMergeLink> mountLinks;
            foreach (MergeChangesInfo merge in merges)
            {
                if (!result.TryGetValue(merge.MountId, out mountLinks))
                {
                    mountLinks = new List<PendingMergeLink>();
                    result.Add(merge.MountId, mountLinks);
                }

                mountLinks.Add(merge.Merge);
            }

            return result;
        }

        /// <summary>
        /// Breadth-first walk of the changed tree. Each item's status is recorded in the
        /// MountUncoInfo of the mount it belongs to. The root mount is keyed WORKSPACE_ROOT, and
        /// each xlink opens a new mount keyed by BuildForXlink(xlink GUID, parent mount). An xlink
        /// is recorded twice: by GUID in the parent mount and, when it has revision info, by root
        /// item id in its own mount.
        /// </summary>
        static Dictionary<MountPointId, MountUncoInfo> GetItemsUncoStatus(
            TreeChangedNode chgTree,
            Dictionary<string, object> indexedUncoPaths,
            bool bIsRecursive,
            IXlinkEditionChecker xlinkEditionChecker)
        {
            Dictionary<MountPointId, MountUncoInfo> result =
                new Dictionary<MountPointId, MountUncoInfo>();

            MountUncoInfo rootMount = new MountUncoInfo();
            result.Add(MountPointId.WORKSPACE_ROOT, rootMount);

            Queue<DirInfo> dirs = new Queue<DirInfo>();
            dirs.Enqueue(new DirInfo(
                MountPointId.WORKSPACE_ROOT, chgTree,
                "/", false, rootMount));

            while (dirs.Count > 0)
            {
                DirInfo dir = dirs.Dequeue();

                foreach (TreeChangedNode child in dir.ChgNode.Children)
                {
                    // Source entries of moves are skipped entirely and get no status.
                    if (child.MovedSrc)
                        continue;

                    // Under a recursive undo path the status is forced to Unco, so the path is not
                    // needed and an empty string stands in place of it.
                    string childPath = dir.IsUnderRecursiveCheckoutPath ?
                        string.Empty : WorkspacePath.CombineCmPath(dir.Path, child.Name);

                    UncoStatus status = GetItemUncoStatus(
                        child, childPath, dir.IsUnderRecursiveCheckoutPath,
                        indexedUncoPaths, xlinkEditionChecker);

                    if (!child.Xlinked)
                    {
                        dir.MountItems.AddItem(child.ItemId, status);

                        if (child.Deleted || !child.HasChildren)
                            continue;

                        // Children inherit the recursive flag only when this item is itself Unco
                        // and the command is recursive. For example, a recursive undo of "/src"
                        // makes everything below it Unco without path lookups. Deleted items and
                        // leaves are not descended into.
                        dirs.Enqueue(new DirInfo(
                            dir.MountId, child, childPath,
                            status != UncoStatus.Unco ? false : bIsRecursive,
                            dir.MountItems));
                        continue;
                    }

                    dir.MountItems.AddItem(child.Xlink.GUID, status);

                    MountUncoInfo xlinkMount = new MountUncoInfo();
                    MountPointId xlinkMountId = MountPointId.BuildForXlink(
                        child.Xlink.GUID, dir.MountId);
                    result.Add(xlinkMountId, xlinkMount);

                    if (child.RevInfo != null)
                        xlinkMount.AddItem(child.RevInfo.ItemId, status);

                    if (child.Deleted || !child.HasChildren)
                        continue;

                    dirs.Enqueue(new DirInfo(
                        xlinkMountId, child, childPath,
                        status != UncoStatus.Unco ? false : bIsRecursive,
                        xlinkMount));
                }
            }

            return result;
        }

        /// <summary>
        /// The order of checks matters: an explicit or inherited undo wins first. Items whose state
        /// is not just Normal are Pending. Items not checked out are Structure. Checked-out files
        /// are Pending. Checked-out directories are Pending when their protection was replaced,
        /// when they have no children, or when they are an edited xlink. Any other checked-out
        /// directory is Structure.
        /// </summary>
        static UncoStatus GetItemUncoStatus(
            TreeChangedNode child,
            string childPath,
            bool bIsUnderRecursiveCheckoutPath,
            Dictionary<string, object> indexedUncoPaths,
            IXlinkEditionChecker xlinkEditionChecker)
        {
            if (bIsUnderRecursiveCheckoutPath || indexedUncoPaths.ContainsKey(childPath))
                return UncoStatus.Unco;

            if (!child.Normal)
                return UncoStatus.Pending;

            if (!child.CheckedOut)
                return UncoStatus.Structure;

            if (!child.IsDirectory())
                return UncoStatus.Pending;

            if (child.IsReplacedFsProtection)
                return UncoStatus.Pending;

            if (!child.HasChildren)
                return UncoStatus.Pending;

            if (child.Xlinked && xlinkEditionChecker.IsXlinkEdited(child))
                return UncoStatus.Pending;

            return UncoStatus.Structure;
        }

        static bool IsFullUnco(
            Dictionary<MountPointId, MountUncoInfo> uncoInfoByMount)
        {
            foreach (MountUncoInfo info in uncoInfoByMount.Values)
            {
                if (info.HasPendingItems())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Deepest mounts are processed first so SetParentXlinksAsUnco can mark xlinks as Unco in
        /// parent mounts before merges on those parent mounts are judged.
        /// </summary>
        static Dictionary<MountPointId, List<PendingMergeLink>> GetInvolvedMerges(
            List<MergeChangesInfo> merges,
            Dictionary<MountPointId, MountUncoInfo> uncoInfoByMount)
        {
            Dictionary<MountPointId, List<PendingMergeLink>> result =
                new Dictionary<MountPointId, List<PendingMergeLink>>();

            if (merges.Count > 1)
                merges.Sort(new MergeChangesInfoReverseDeepSorter());

            foreach (MergeChangesInfo mergeInfo in merges)
            {
                if (!IsMergeInvolved(mergeInfo, uncoInfoByMount))
                    continue;

                if (!mergeInfo.MountId.IsRoot)
                    SetParentXlinksAsUnco(mergeInfo.MountId, uncoInfoByMount);

                AddInvolvedPendingMergeLink(mergeInfo.MountId, mergeInfo.Merge, result);
            }

            return result;
        }

        static bool IsMergeInvolved(
            MergeChangesInfo mergeInfo,
            Dictionary<MountPointId, MountUncoInfo> uncoInfoByMount)
        {
            MountUncoInfo mountUncoInfo;
            // A merge on a mount absent from the changed tree is never involved.
            if (!uncoInfoByMount.TryGetValue(mergeInfo.MountId, out mountUncoInfo))
                return false;

            if (IsEmptyMerge(mergeInfo, mountUncoInfo))
                return IsEmptyMergeInvolved(
                    mergeInfo.MountId, mountUncoInfo, uncoInfoByMount);

            return IsNotEmptyMergeInvolved(mergeInfo, mountUncoInfo, uncoInfoByMount);
        }

        /// <summary>
        /// A merge counts as empty when it has no changes or none of its item ids was recorded
        /// under any status in its mount.
        /// </summary>
        static bool IsEmptyMerge(MergeChangesInfo mergeInfo, MountUncoInfo mountUncoInfo)
        {
            if (mergeInfo.MergeChanges == null ||
                mergeInfo.MergeChanges.Count == 0)
            {
                return true;
            }

            foreach (object itemId in mergeInfo.MergeChanges.Keys)
            {
                if (mountUncoInfo.IsChangedItem(itemId))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// An empty merge is involved when its mount keeps no pending items; otherwise only a
        /// non-root mount qualifies, and only when the parent mount marks this mount's Id as Unco.
        /// </summary>
        static bool IsEmptyMergeInvolved(
            MountPointId mergeMountId,
            MountUncoInfo mountUncoInfo,
            Dictionary<MountPointId, MountUncoInfo> uncoInfoByMount)
        {
            if (!mountUncoInfo.HasPendingItems())
                return true;

            if (mergeMountId.IsRoot)
                return false;

            MountUncoInfo parentMount;
            if (!uncoInfoByMount.TryGetValue(mergeMountId.Parent, out parentMount))
                return false;

            return parentMount.IsUncoItem(mergeMountId.Id);
        }

        /// <summary>
        /// Scans the merge's items, tracking whether any is Unco and whether any will stay pending.
        /// It throws CannotPerformPartialUndoException once both hold. For example, items A (Unco)
        /// and B (Pending) throw, while only non-xlink Structure items return false. Despite its
        /// name, the first flag is set only by Unco items.
        /// </summary>
        static bool IsNotEmptyMergeInvolved(
            MergeChangesInfo mergeInfo,
            MountUncoInfo mountUncoInfo,
            Dictionary<MountPointId, MountUncoInfo> uncoInfoByMount)
        {
            bool atLeastOneItemIsUncoOrStructure = false;
            bool atLeastOneItemIsPending = false;
            foreach (object itemId in mergeInfo.MergeChanges.Keys)
            {
                atLeastOneItemIsUncoOrStructure |= mountUncoInfo.IsUncoItem(itemId);

                atLeastOneItemIsPending |= mountUncoInfo.IsPendingItem(itemId);

                // A Structure item whose id is a Guid is an xlink; it counts as pending when the
                // xlink's own mount still has pending items.
                if (!atLeastOneItemIsPending && 
                    mountUncoInfo.IsStructureItem(itemId) &&
                    itemId is Guid)
                {
                    atLeastOneItemIsPending = !IsStructureXlinkUnco(
                        MountPointId.BuildForXlink((Guid)itemId, mergeInfo.MountId), 
                        uncoInfoByMount);

                }

                if (atLeastOneItemIsUncoOrStructure && atLeastOneItemIsPending)
                    throw new CannotPerformPartialUndoException();
            }

            return atLeastOneItemIsUncoOrStructure;
        }

        static bool IsStructureXlinkUnco(
            MountPointId xlinkMountId,
            Dictionary<MountPointId, MountUncoInfo> uncoInfoByMount)
        {
            MountUncoInfo xlinkInfo;
            // An xlink mount with no recorded info has nothing pending, so the xlink counts as
            // undone.
            if (!uncoInfoByMount.TryGetValue(xlinkMountId, out xlinkInfo))
                return true;

            return !xlinkInfo.HasPendingItems();
        }

        /// <summary>
        /// Walks from mountId up to the root, marking each mount's Id as Unco in its parent mount;
        /// stops early if a parent mount was never recorded. The id may then sit in the Unco set as
        /// well as another set.
        /// </summary>
        static void SetParentXlinksAsUnco(
            MountPointId mountId,
            Dictionary<MountPointId, MountUncoInfo> uncoInfoByMount)
        {
            while (!mountId.IsRoot)
            {
                MountUncoInfo mountUncoInfo;
                if (!uncoInfoByMount.TryGetValue(mountId.Parent, out mountUncoInfo))
                    return;

                if (!mountUncoInfo.IsUncoItem(mountId.Id))
                    mountUncoInfo.AddItem(mountId.Id, UncoStatus.Unco);

                mountId = mountId.Parent;
            }
        }

        static void AddInvolvedPendingMergeLink(
            MountPointId mountId,
            PendingMergeLink merge,
            Dictionary<MountPointId, List<PendingMergeLink>> involvedMerges)
        {
            List<PendingMergeLink> mountLinks;
            if (!involvedMerges.TryGetValue(mountId, out mountLinks))
            {
                mountLinks = new List<PendingMergeLink>();
                involvedMerges.Add(mountId, mountLinks);
            }

            mountLinks.Add(merge);
        }

        /// <summary>
        /// Queue entry for GetItemsUncoStatus: the directory node, its path, its mount and whether
        /// it lies under a recursive undo path.
        /// </summary>
        class DirInfo
        {
            internal readonly MountPointId MountId;
            internal readonly TreeChangedNode ChgNode;
            internal readonly string Path;
            internal readonly bool IsUnderRecursiveCheckoutPath;
            internal readonly MountUncoInfo MountItems;

            internal DirInfo(
                MountPointId mountId,
                TreeChangedNode chg,
                string path,
                bool bIsUnderRecursiveCo,
                MountUncoInfo mountItems)
            {
                MountId = mountId;
                ChgNode = chg;
                Path = path;
                IsUnderRecursiveCheckoutPath = bIsUnderRecursiveCo;
                MountItems = mountItems;
            }
        }

        /// <summary>
        /// Orders deeper mounts first; equal depths compare as 0, and List.Sort is unstable, so
        /// their relative order is not kept.
        /// </summary>
        class MergeChangesInfoReverseDeepSorter : IComparer<MergeChangesInfo>
        {
            public int Compare(MergeChangesInfo x, MergeChangesInfo y)
            {
                if (object.ReferenceEquals(x, y))
                    return 0;

                int deepX = GetDeep(x.MountId);
                int deepY = GetDeep(y.MountId);

                if (deepX < deepY) return 1;
                if (deepX > deepY) return -1;

                return 0;
            }

            /// <summary>
            /// Counts parent hops to the root: 0 for the root, 1 for an xlink directly under it.
            /// </summary>
            static int GetDeep(MountPointId mountId)
            {
                int count = 0;
                while (!mountId.IsRoot)
                {
                    count++;
                    mountId = mountId.Parent;
                }
                return count;
            }
        }

        enum UncoStatus : byte
        {
            Unco,
            Structure,
            Pending
        }

        /// <summary>
        /// Three id sets, one per status, using dictionaries with null values; ids are item ids, or
        /// GUIDs for xlinks. Adding the same id again is harmless.
        /// </summary>
        class MountUncoInfo
        {
            internal void AddItem(object itemId, UncoStatus status)
            {
                switch(status)
                {
                    case UncoStatus.Pending:
                        mPendingItems[itemId] = null;
                        break;

                    case UncoStatus.Structure:
                        mStructureItems[itemId] = null;
                        break;

                    case UncoStatus.Unco:
                        mUncoItems[itemId] = null;
                        break;

                    default:
                        throw new NotSupportedException(
                            "Not supported status " + status.ToString());
                }
            }

            internal bool IsUncoItem(object itemId)
            {
                return mUncoItems.ContainsKey(itemId);
            }

            internal bool IsStructureItem(object itemId)
            {
                return mStructureItems.ContainsKey(itemId);
            }

            internal bool IsPendingItem(object itemId)
            {
                return mPendingItems.ContainsKey(itemId);
            }
            internal bool IsChangedItem(object itemId)
            {
                return mUncoItems.ContainsKey(itemId) ||
                    mPendingItems.ContainsKey(itemId) ||
                    mStructureItems.ContainsKey(itemId);
            }

            internal bool HasPendingItems()
            {
                return mPendingItems.Count > 0;
            }

            Dictionary<object, object> mUncoItems = new Dictionary<object, object>();
            Dictionary<object, object> mStructureItems = new Dictionary<object, object>();
            Dictionary<object, object> mPendingItems = new Dictionary<object, object>();
        }
    }
}
