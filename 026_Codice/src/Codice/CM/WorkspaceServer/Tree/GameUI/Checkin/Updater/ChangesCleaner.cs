/*
 * Removes from a mount's changes tree the changes that a checkin has just covered, or turns them
 * back into plain nodes. A breadth-first walk pushes the nodes that the changes finder reports as
 * checked in onto a stack. Popping that stack handles deeper nodes before their ancestors and the
 * mount root last. Each popped node is dropped, converted to normal, or kept checked out as the
 * locks updater decides, and its current revision is recorded where the finder holds no result for
 * it. The return value is true only when the mount root itself ends up with no changes left.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Common.GameUI.Checkin;
using Codice.Client.Common.Tree;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.Checkin.Updater
{
    public static class ChangesCleaner
    {
        public static bool CleanChanges(
            MountPointId mountId,
            TreeChangedNode mountChgTree,
            IChangesFinder ciChangesFinder,
            ICheckinLocksUpdater checkinLocksUpdater,
            IResultFinder resultFinder)
        {
            if (mountChgTree == null)
                throw new NotSupportedException("Changed tree cannot be null.");

            Stack<TreeChangedNode> pendingCiChanges =
                GetCheckinChangesToProcess(
                    mountId, mountChgTree, ciChangesFinder);

            return CleanChanges(
                mountChgTree, pendingCiChanges,
                checkinLocksUpdater, resultFinder);
        }

        static Stack<TreeChangedNode> GetCheckinChangesToProcess(
            MountPointId mountId,
            TreeChangedNode mountChgTree,
            IChangesFinder ciChangesFinder)
        {
            Stack<TreeChangedNode> ciChanges = new Stack<TreeChangedNode>();
            Queue<TreeChangedNode> chgsPending = new Queue<TreeChangedNode>();
            chgsPending.Enqueue(mountChgTree);

            Dictionary<object, object> processedMovedItems =
                new Dictionary<object, object>();

            while (chgsPending.Count > 0)
            {
                TreeChangedNode chg = chgsPending.Dequeue();

                // A moved item can be reached at both its source and its destination, which share
                // one ItemId. The first visit is only recorded and skipped; the second is
                // processed, switched to the destination if it is the source. Example: with /a
                // moved to /b/a, /a is dequeued first and skipped, and /b/a is processed once.
                if (chg.Moved)
                {
                    if (!processedMovedItems.ContainsKey(chg.ItemId))
                    {
                        processedMovedItems.Add(chg.ItemId, null);
                        continue;
                    }

                    if (chg.MovedSrc)
                        chg = ((TreeMovedNode)chg).GetDestination();
                }

                if (ciChangesFinder.IsItemChanged(
                        mountId, GetItemId(chg, mountChgTree)))
                    ciChanges.Push(chg);

                if (!chg.HasChildren)
                    continue;

                // Exploring an xlink - we must stop but considering that
                // there could be a checkin on beh of the xlink itself
                // (ie: idle@my_xlink)
                if (chg.Xlinked && chg != mountChgTree)
                    continue;

                foreach (TreeChangedNode child in chg.Children)
                    chgsPending.Enqueue(child);
            }

            return ciChanges;
        }

        static object GetItemId(TreeChangedNode chg, TreeChangedNode root)
        {
            // For an xlink, the ItemId of the changed node must not conside
            // in the processed list.
            return (chg == root) ? chg.RevInfo.ItemId : chg.ItemId;
        }

        static bool CleanChanges(
            TreeChangedNode mountChgRoot,
            Stack<TreeChangedNode> ciChanges,
            ICheckinLocksUpdater checkinLocksUpdater,
            IResultFinder resultFinder)
        {
            // An empty stack means nothing under this mount was checked in, so the tree is not
            // reported as empty.
            if (ciChanges.Count == 0)
                return false;

            while (ciChanges.Count > 0)
            {
                TreeChangedNode chg = ciChanges.Pop();

                // The root was enqueued first, so if it was pushed it is popped last, and the loop
                // ends with it either way.
                if (chg == mountChgRoot)
                {
                    // If we are checking-in an empty directory, it is no longer
                    // checked-out, so the local changed node has been removed.
                    if (NeedRestoreOriginalRevision(chg, resultFinder))
                        SaveResultRevision(chg, resultFinder);

                    // A plain root with no children has nothing left to keep, and this is reported
                    // as an empty tree.
                    if (!chg.HasChildren && !chg.Xlinked)
                        return true;

                    ConvertToNormal(chg, false);
                    return false;
                }

                // Deleted descendants are removed first. A deleted node that still holds other
                // changes afterwards makes ConvertToNormal throw.
                if (chg.Deleted)
                    CleanDeletedChildren(chg);

                // A node with changes still below it must stay as the parent of those changes, so
                // it becomes normal instead of being removed.
                if (chg.HasChildren)
                {
                    if (NeedRestoreOriginalRevision(chg, resultFinder))
                        SaveResultRevision(chg, resultFinder);

                    ConvertToNormal(chg, false);
                    continue;
                }

                // A file that is not checked out, e.g. one that was only moved, is dropped without
                // recording any revision.
                if (!chg.CheckedOut && !chg.IsDirectory())
                {
                    CleanChange(chg);
                    continue;
                }

                // KeepFileCheckedOut also queues the file's lock action as a side effect.
                if (checkinLocksUpdater.KeepFileCheckedOut(chg))
                {
                    // Convert to normal but keep it checked-out
                    ConvertToNormal(chg, true);
                    continue;
                }

                if (NeedRestoreOriginalRevision(chg, resultFinder))
                    SaveResultRevision(chg, resultFinder);

                CleanChange(chg);
            }

            return false;
        }

        /// <summary>
        /// Records the node's current revision as the checkin result, keyed by xlink GUID for
        /// xlinked nodes and by item id otherwise.
        /// </summary>
        static void SaveResultRevision(
            TreeChangedNode chg, IResultFinder resultFinder)
        {
            if (chg.Xlinked)
            {
                // Two cases: an xlink root like idle@my_xlink or the root
                // of the xlink like "my_xlink".
                // The root of an xlink always has children.
                resultFinder.UpdateXlinkResultRevision(
                    chg.Xlink.GUID, chg.RevInfo);
                return;
            }

            resultFinder.UpdateResultRevision(chg.RevInfo.ItemId, chg.RevInfo);
        }

        /// <summary>
        /// Walks only the deleted descendants breadth-first, removing leaves at once and stacking
        /// inner directories. It then pops the stack deepest first and removes each directory that
        /// has become empty. Example: with /d, /d/e and /d/e/f all deleted, f is removed during the
        /// walk, e is popped with no children and removed, and d stays for the caller.
        /// </summary>
        static void CleanDeletedChildren(TreeChangedNode deleted)
        {
            // Every child WChanged of deleted must be permanently removed
            // (for both directories and files).
            // For Windows, we can't even think about trying to delete
            // the directory, even if all its children are going to be deleted,
            // because the operation will fail.

            if (!deleted.HasChildren)
                return;

            Queue<TreeChangedNode> chgsPending = new Queue<TreeChangedNode>();
            Stack<TreeChangedNode> directories = new Stack<TreeChangedNode>();

            chgsPending.Enqueue(deleted);

            while (chgsPending.Count > 0)
            {
                TreeChangedNode chg = chgsPending.Dequeue();

                if (!chg.HasChildren)
                {
                    RemoveChangedNode(chg);
                    continue;
                }

                foreach (TreeChangedNode child in chg.Children)
                {
                    if (!child.Deleted)
                        continue;

                    chgsPending.Enqueue(child);
                }

                // The deleted node itself is never removed here; CleanChanges decides its fate.
                if (chg == deleted)
                    continue;

                directories.Push(chg);
            }

            while (directories.Count > 0)
            {
                TreeChangedNode chg = directories.Pop();

                if (chg.HasChildren)
                    continue;

                RemoveChangedNode(chg);
            }
        }

        static void ConvertToNormal(
            TreeChangedNode chg, bool bKeepCheckedout)
        {
            if (chg.Deleted)
                throw new NotSupportedException(
                    "A deleted directory cannot contain changes after the ci operation.");

            // Read before conversion, since the node is replaced by a new normal one.
            bool bLocalCheckedout =
                bKeepCheckedout || TreeChangedNodeOperations.NeedCheckout(chg);

            // The source half of a move is removed, so the converted destination is not left
            // paired with a stale source.
            if (chg.MovedDst)
                CleanChange(((TreeMovedNode)chg).GetSource());

            chg = TreeChangedNodeOperations.ConvertToNormal(chg, chg.Parent);
            chg.CheckedOut = bLocalCheckedout;
        }

        static void CleanChange(TreeChangedNode chg)
        {
            // Removing a move destination removes its source node as well, recursively.
            if (chg.MovedDst)
                CleanChange(((TreeMovedNode)chg).GetSource());

            RemoveChangedNode(chg);
        }

        static void RemoveChangedNode(TreeChangedNode chg)
        {
            chg.Parent.RemoveChild(chg);
        }

        static bool NeedRestoreOriginalRevision(
            TreeChangedNode chg, IResultFinder resultFinder)
        {
            // Only checked-out or deleted nodes can need this. An xlinked node needs it when it
            // has no children; any other node needs it when the finder holds no result revision
            // for its item.
            if (!chg.CheckedOut && !chg.Deleted)
                return false;

            if (chg.Xlinked)
                return !chg.HasChildren;

            return !resultFinder.ContainsRevisionForItem(chg.RevInfo.ItemId);
        }
    }
}
