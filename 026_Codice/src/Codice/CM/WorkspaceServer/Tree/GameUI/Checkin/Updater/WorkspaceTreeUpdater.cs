/*
 * Copies checkin results from the result finder into the cached workspace tree under one mount.
 * UpdateWorkspaceNodes walks the tree breadth-first from the mount node. Xlink nodes get their
 * xlink definition and file protection updated, and those below the mount also get their root
 * revision and are not descended. Every other node gets its protection, revision and local file
 * info. For the workspace root mount, the tree is then flagged as a GameUI workspace.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common.GameUI.Checkin;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.Checkin.Updater
{
    public class WorkspaceTreeUpdater
    {
        public WorkspaceTreeUpdater(
            WorkspaceInfo wkInfo,
            IChangesFinder ciChangesFinder)
        {
            mWkInfo = wkInfo;
            mCiChanges = ciChangesFinder;
        }

        public void UpdateWorkspaceTree(
            MountPointId mountId,
            string mountCmPath,
            IResultFinder resultFinder)
        {
            // In order to update the WorkspaceTree we need to:
            //
            // - Update the revid and the properties overridden in changed
            // - Update the file protection of the xlinks in case the checkin has changed them

            UpdateWorkspaceNodes(mountId, mountCmPath, resultFinder);

            // Only the root mount flags the whole tree; xlink mounts leave the flag as it is.
            if (!mountId.IsWorkspaceRoot)
                return;

            SetAsGameUIWorkspace();
        }

        void UpdateWorkspaceNodes(
            MountPointId mountId,
            string mountCmPath,
            IResultFinder resultFinder)
        {
            WorkspaceTreeNode mountWkNode =
                WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                UnsafeGetInternalNodeFromCmPath(mountCmPath);

            Queue<WorkspaceTreeNode> pendingNodes =
                new Queue<WorkspaceTreeNode>();

            // The mount node can itself be an xlink node when the mount is an xlink. In that case
            // it is updated both as an xlink and as a normal node, and its children are descended.
            pendingNodes.Enqueue(mountWkNode);

            while (pendingNodes.Count > 0)
            {
                WorkspaceTreeNode node = pendingNodes.Dequeue();

                if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                {
                    XlinkWorkspaceTreeNode xlinkWkNode =
                        (XlinkWorkspaceTreeNode)node;

                    UpdateXlink(xlinkWkNode, resultFinder);

                    /*
                     * If the xlink has has been checked-in.
                     */
                    if (node != mountWkNode)
                    {
                        // A nested xlink's contents belong to its own mount, so only its root
                        // revision is updated and its children are skipped.
                        UpdateXlinkRootRevision(xlinkWkNode, resultFinder);
                        continue;
                    }
                }

                UpdateWkNode(mountId, node, resultFinder);

                if (!node.HasChildren)
                    continue;

                foreach (WorkspaceTreeNode child in node.Children)
                    pendingNodes.Enqueue(child);
            }
        }

        static void UpdateXlink(
            XlinkWorkspaceTreeNode wkNode,
            IResultFinder resultFinder)
        {
            ClientXlink resultXlink;

            // The definition and the file protection are looked up separately by xlink GUID, so
            // either can change without the other.
            if (resultFinder.TryGetResultXlink(
                wkNode.Xlink.GUID, out resultXlink))
                XlinkWorkspaceTreeNode.Update.UpdateXlink(wkNode, resultXlink);

            int xlinkResultFsProtection;

            if (resultFinder.TryGetXlinkResultFsProtection(
                wkNode.Xlink.GUID, out xlinkResultFsProtection))
                WorkspaceTreeNode.Update.
                    UpdateItemFsProtection(wkNode, xlinkResultFsProtection);
        }

        static void UpdateXlinkRootRevision(
            XlinkWorkspaceTreeNode wkNode,
            IResultFinder resultFinder)
        {
            RevisionInfo resultRevision;

            if (!resultFinder.TryGetXlinkResultRevision(
                wkNode.Xlink.GUID, out resultRevision))
                return;

            // The revision is passed through the revision cache for the node's repository spec.
            WorkspaceTreeNode.Update.UpdateRevisionInfo(
                wkNode, TreeRevisionInfoCacheFactory.Get().
                Add(wkNode.RepSpec, resultRevision));
        }

        void UpdateWkNode(
            MountPointId mountId,
            WorkspaceTreeNode wkNode,
            IResultFinder resultFinder)
        {
            int resultFsProtection;

            // Protection is applied even when the item has no result revision.
            if (resultFinder.TryGetResultFsProtection(
                wkNode.RevInfo.ItemId, out resultFsProtection))
                WorkspaceTreeNode.Update.
                    UpdateItemFsProtection(wkNode, resultFsProtection);

            RevisionInfo result;

            // Items for which the checkin produced no revision keep both their revision and their
            // local info.
            if (!resultFinder.TryGetResultRevision(
                wkNode.RevInfo.ItemId, out result))
                return;

            WorkspaceTreeNode.Update.UpdateRevisionAndLocalInfo(
                wkNode,
                TreeRevisionInfoCacheFactory.Get().Add(wkNode.RepSpec, result),
                GetLocalInfo(mountId, wkNode));
        }

        FileLocalInfo GetLocalInfo(
            MountPointId mountId, WorkspaceTreeNode wkNode)
        {
            // Directories keep their local info; only file nodes take the checkin's timestamp,
            // size and hash.
            if (wkNode.RevInfo.Type == EnumRevisionType.enDirectory)
                return wkNode.LocalInfo;

            GameUICheckinItemData ciData = mCiChanges.GetCiData(
                mountId, wkNode.RevInfo.ItemId);

            // A missing checkin entry or a MinValue timestamp means no local data was recorded, so
            // the current info stays.
            if (ciData == null || ciData.LocalTimeUtc == System.DateTime.MinValue)
                return wkNode.LocalInfo;

            return new FileLocalInfo(
                ciData.LocalTimeUtc, ciData.Size, ciData.Hash);
        }

        void SetAsGameUIWorkspace()
        {
            WorkspaceTreeCache.GetWorkspaceTree(
                mWkInfo).SetAsGameUIWorkspace();
        }

        /// <summary>
        /// Shared by all calls; the changes finder supplies the per-item checkin data used for
        /// local info.
        /// </summary>
        WorkspaceInfo mWkInfo;
        IChangesFinder mCiChanges;
    }
}
