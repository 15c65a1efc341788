/*
 * Walks a changed tree breadth-first and copies checkin results from an IResultFinder into its
 * nodes. Xlinked nodes below the root get the result xlink and protection, and their subtrees are
 * not visited. Other nodes get protection and revision. A checked-out node's result revision is
 * replaced by a checkout revision, and a result revision a node cannot take is removed from the
 * finder.
 */
using Codice.CM.Common;
using Codice.Client.Commands.Tree;
using Codice.Client.Common.GameUI.Checkin;
using Codice.Client.Commands.Xlinks;
using System.Collections.Generic;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.Checkin.Updater
{
    public static class ChangedTreeUpdater
    {
        public static void UpdateChgTree(
            TreeChangedNode chgTree, IResultFinder resultFinder)
        {
            if (chgTree == null)
                return;

            Queue<TreeChangedNode> bfsQueue = new Queue<TreeChangedNode>();
            bfsQueue.Enqueue(chgTree);

            while (bfsQueue.Count > 0)
            {
                TreeChangedNode chg = bfsQueue.Dequeue();
                // The root is treated as a normal node even when xlinked.
                if (chg.Xlinked && chg != chgTree)
                {
                    UpdateXlink(chg, resultFinder);
                    continue;
                }

                UpdateRevision(chg, resultFinder);

                if (!chg.HasChildren)
                    continue;

                foreach (TreeChangedNode i in chg.Children)
                    bfsQueue.Enqueue(i);
            }
        }

        static void UpdateXlink(TreeChangedNode chg, IResultFinder resultFinder)
        {
            if (chg.MovedSrc || chg.Deleted)
                return;

            ClientXlink resultXlink;
            if (resultFinder.TryGetResultXlink(chg.Xlink.GUID, out resultXlink))
                chg.Xlink = resultXlink;

            int fsProtection;
            if (!resultFinder.TryGetXlinkResultFsProtection(
                chg.Xlink.GUID, out fsProtection))
                return;

            chg.ItemFSProtection = fsProtection;
        }

        /// <summary>
        /// Skips deleted and move-source nodes. A move destination also updates its source node's
        /// protection and revision.
        /// </summary>
        static void UpdateRevision(TreeChangedNode chg, IResultFinder resultFinder)
        {
            if (chg.MovedSrc || chg.Deleted)
                return;

            long itemId = chg.RevInfo.ItemId;

            int fsProtection;
            if (resultFinder.TryGetResultFsProtection(itemId, out fsProtection))
            {
                chg.ItemFSProtection = fsProtection;
                if (chg.MovedDst)
                    ((TreeMovedNode)chg).GetSource().ItemFSProtection = fsProtection;
            }

            RevisionInfo revInfo;
            if (!resultFinder.TryGetResultRevision(itemId, out revInfo))
                return;

            // The revision is not applied, and it is removed from the finder so it is not used
            // later.
            if (!CanUpdateRevision(chg))
            {
                resultFinder.RemoveResultRevision(itemId);
                return;
            }

            if (chg.MovedDst)
                ((TreeMovedNode)chg).GetSource().UpdateRevisionInfo(revInfo);

            chg.UpdateRevisionInfo(revInfo);

            if (!chg.CheckedOut)
                return;

            // The node keeps its checked-out state, so the finder's result is replaced by a
            // checkout revision on the same branch.
            resultFinder.UpdateResultRevision(itemId,
                TreeOperations.CheckoutRevision(revInfo, revInfo.BranchId));
        }

        /// <summary>
        /// Normal nodes always qualify, move destinations only when not replaced, and any other
        /// change does not.
        /// </summary>
        static bool CanUpdateRevision(TreeChangedNode chg)
        {
            if (chg.Normal)
                return true;

            if (!chg.MovedDst)
                return false;

            return !chg.Replaced;
        }
    }
}
