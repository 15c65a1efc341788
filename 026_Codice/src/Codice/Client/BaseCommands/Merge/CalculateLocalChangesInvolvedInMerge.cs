/*
 * Selects the local pending changes whose items are hit by a merge conflict. It groups the changes
 * by mount and walks the root conflicts and the conflicts of resolved writable xlinks with a
 * matching mount id. Each conflict's destination item id is compared against the changes of that
 * mount. A matched change is moved from its mount list into the result, so it appears at most once
 * even if several conflicts name its item.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    public static class CalculateLocalChangesInvolvedInMerge
    {
        /// <summary>
        /// Returns an empty list when there are no local changes, when the result status is not
        /// AncestorCalculated, or when there are no conflicts. mergeResult itself must not be null,
        /// because its status is read without a check.
        /// </summary>
        public static List<ChangeInfo> Calculate(
            List<ChangeInfo> localChanges, MergeResult mergeResult)
        {
            List<ChangeInfo> result = new List<ChangeInfo>();

            if (localChanges == null ||
                localChanges.Count == 0)
                return result;

            if (mergeResult.ResultStatus != MergeResultStatus.AncestorCalculated)
                return result;

            if (mergeResult.ResultConflicts == null ||
                !mergeResult.ResultConflicts.HasConflicts())
                return result;

            // The grouping happens once, up front. The lists are then consumed destructively by
            // the walk, so the local changes list passed in is left untouched.
            Dictionary<MountPointId, List<ChangeInfo>> changesByMount =
                BuildChangesByMount(localChanges);

            // The walk starts at the workspace root mount. Xlinked mounts are reached through
            // recursion from there.
            WalkMountConflicts(
                MountPointId.WORKSPACE_ROOT,
                mergeResult.ResultConflicts,
                changesByMount,
                result);

            return result;
        }

        static void WalkMountConflicts(
            MountPointId mountId,
            MergeTreeResult merge,
            Dictionary<MountPointId, List<ChangeInfo>> changesByMount,
            List<ChangeInfo> result)
        {
            foreach (ClientWritableXlinkConflict xlinkConflict in merge.WritableXlinkConflicts)
            {
                // Only descends into xlinks whose conflict is resolved and whose nested result has
                // conflicts of its own.
                if (!xlinkConflict.IsResolved())
                    continue;

                if (xlinkConflict.XlinkMergeResult == null ||
                    xlinkConflict.XlinkMergeResult.ResultConflicts == null ||
                    !xlinkConflict.XlinkMergeResult.ResultConflicts.HasConflicts())
                    continue;

                // The child mount id is built from the xlink GUID and the current mount. It has to
                // equal the Mount.Id recorded on the changes inside that xlink, or those changes
                // are never matched.
                WalkMountConflicts(
                    MountPointId.BuildForXlink(
                        xlinkConflict.Src.Xlink.GUID, mountId),
                    xlinkConflict.XlinkMergeResult.ResultConflicts,
                    changesByMount,
                    result);
            }

            List<ChangeInfo> changed;
            // The recursion into xlinks runs before this early return. A mount with no local
            // changes of its own therefore still has its child xlinks visited.
            if (!changesByMount.TryGetValue(mountId, out changed))
                return;

            // Each conflict category is checked in turn against the same list for this mount.
            // Changes matched by an earlier category are already removed and cannot match a later
            // one.
            WalkConflicts(merge.EvilTwins, changed, result);
            WalkConflicts(merge.AddMoveConflicts, changed, result);
            WalkConflicts(merge.ChangeDeleteConflicts, changed, result);
            WalkConflicts(merge.CyleMoveConflicts, changed, result);
            WalkConflicts(merge.DeleteChangeConflicts, changed, result);
            WalkConflicts(merge.DeleteMoveConflicts, changed, result);
            WalkConflicts(merge.DivergentMoveConflicts, changed, result);
            WalkConflicts(merge.LoadedTwiceConflicts, changed, result);
            WalkConflicts(merge.MoveAddConflicts, changed, result);
            WalkConflicts(merge.MoveDeleteConflicts, changed, result);
            WalkConflicts(merge.MovedEvilTwins, changed, result);
            WalkConflicts(merge.DeleteMoveSourceConflicts, changed, result);
            WalkConflicts(merge.MoveSourceDeleteConflicts, changed, result);
            WalkConflicts(merge.FileConflicts, changed, result);
        }


        static void WalkConflicts(
            MergeConflictArray fileConflicts,
            List<ChangeInfo> changed,
            List<ChangeInfo> result)
        {
            // Matching uses only the destination item id of each conflict.
            foreach (MergeConflict fileConflict in fileConflicts)
                AddRelatedChangesByItem(fileConflict.GetDstItemId(), changed, result);
        }

        static void AddRelatedChangesByItem(
            object itemId,
            List<ChangeInfo> changes,
            List<ChangeInfo> result)
        {
            // Iterates backwards so that RemoveAt does not shift the indexes still to be visited.
            // Every change matching the id is taken, not just the first one.
            for (int idx = changes.Count - 1; idx >= 0; idx--)
            {
                ChangeInfo change = changes[idx];

                // Xlink changes are compared by their client xlink GUID, and all other changes by
                // RevInfo.ItemId. Because object.Equals is used, the boxed id types must agree as
                // well as the values.
                if (
                    (change.IsXlink &&
                     !itemId.Equals(change.ClientXLink.GUID)) ||
                    (!change.IsXlink &&
                     !itemId.Equals(change.RevInfo.ItemId)))
                    continue;

                result.Add(change);
                changes.RemoveAt(idx);
            }
        }

        private static Dictionary<MountPointId, List<ChangeInfo>>
            BuildChangesByMount(List<ChangeInfo> changes)
        {
            Dictionary<MountPointId, List<ChangeInfo>> result =
                new Dictionary<MountPointId, List<ChangeInfo>>();

            foreach (ChangeInfo change in changes)
            {
                // An xlink change is keyed by the mount that contains the xlink, its parent mount,
                // so it is matched together with the conflicts of that parent tree.
                MountPointId mount = change.IsXlink
                    ? change.XlinkParentMount.Id : change.Mount.Id;

                List<ChangeInfo> mountChanges;
                if (!result.TryGetValue(mount, out mountChanges))
                {
                    mountChanges = new List<ChangeInfo>();
                    result.Add(mount, mountChanges);
                }

                mountChanges.Add(change);
            }

            return result;
        }
    }
}
