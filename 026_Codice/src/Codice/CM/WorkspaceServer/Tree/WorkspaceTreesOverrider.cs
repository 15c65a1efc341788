/*
 * Replaces the revision info of directories in a workspace tree, and in its pending changes tree,
 * with revisions taken from the given server trees, mount by mount. The constructor indexes each
 * mount's server tree by item id. The mountPoints and tree lists are matched by position.
 * OverrideDirectoryRevisions then walks both trees from the workspace root under the tree's writer
 * lock. When it crosses an xlink it switches to that xlink's mount id. A directory is updated when
 * its item id is indexed for that mount with a different revision id. The subtree of a mount that
 * has no index is skipped entirely.
 */
using System;
using System.Collections.Generic;

using Codice;
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common.Tree;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;

namespace Codice.CM.WorkspaceServer.Tree
{
    internal class WorkspaceTreesOverrider
    {
        /// <summary>
        /// tree needs at least as many entries as mountPoints. A mount id listed twice merges both
        /// trees into one index, and later entries overwrite matching item ids.
        /// </summary>
        internal WorkspaceTreesOverrider(
            IList<MountPoint> mountPoints,
            IList<TreeNode> tree)
        {
            for (int i = 0; i < mountPoints.Count; i++)
            {
                BuildTreeCache(mountPoints[i].Id, tree[i]);
            }
        }

        internal void OverrideDirectoryRevisions(
            WorkspaceInfo wkInfo,
            bool bPreserveCheckouts)
        {
            WorkspaceTree tree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            WorkspaceTree.WriterLockInfo lockInfo = tree.AcquireWriterLock();

            try
            {
                WorkspaceTreeNode wkTreeRootNode = tree.UnsafeGetInternalRootNode();
                OverrideInWorkspaceTree(
                    MountPointId.WORKSPACE_ROOT, wkTreeRootNode, bPreserveCheckouts);

                TreeChangedNode changesTree = tree.UnsafeGetInternalChangesTree(false);
                // Without a changes tree only the workspace tree is updated. The finally block
                // still releases the writer lock.
                if (changesTree == null)
                    return;

                OverrideInChangesTree(MountPointId.WORKSPACE_ROOT, changesTree);
            }
            finally
            {
                tree.ReleaseWriterLock(ref lockInfo);
            }
        }

        void OverrideInWorkspaceTree(
            MountPointId mountId, WorkspaceTreeNode wkTreeNode,
            bool bPreserveCheckouts)
        {
            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(wkTreeNode))
            {
                // An xlinked node starts its own mount, so build its id from the xlink
                ClientXlink xlink = XlinkWorkspaceTreeNode.GetXlink(wkTreeNode);
                mountId = MountPointId.BuildForXlink(xlink.GUID, mountId);
            }

            // A mount without an index stops the walk here, along with every mount nested below
            // it.
            if (!mCache.ContainsKey(mountId))
                return;

            // A node with no revision info, or one that is not a directory, ends the walk,
            // including at the root.
            if(!IsDirectory(wkTreeNode.RevInfo))
                return;

            RevisionInfo newRevInfo;
            if (TryGetNewRevision(mountId, wkTreeNode.RevInfo, out newRevInfo))
                UpdateWorkspaceRevision(wkTreeNode, newRevInfo, bPreserveCheckouts);

            if (!wkTreeNode.HasChildren)
                return;

            foreach (WorkspaceTreeNode childWkTreeNode in wkTreeNode.Children)
            {
                if (!IsDirectory(childWkTreeNode.RevInfo))
                    continue;

                OverrideInWorkspaceTree(
                    mountId, childWkTreeNode, bPreserveCheckouts);
            }
        }

        static void UpdateWorkspaceRevision(
            WorkspaceTreeNode wkTreeNode,
            RevisionInfo newRevInfo,
            bool bPreserveCheckouts)
        {
            // When checkouts are preserved, a checked-out directory keeps being a checkout: the
            // new revision becomes a checkout revision on the node's current branch.
            if (bPreserveCheckouts && wkTreeNode.RevInfo.CheckedOut)
            {
                WorkspaceTreeNode.Update.UpdateRevisionInfo(
                    wkTreeNode,
                    TreeOperations.CheckoutRevision(
                        newRevInfo, wkTreeNode.RevInfo.BranchId));
                return;
            }

            // Otherwise the new revision is added to the shared revision info cache for the node's
            // repository, and the instance that call returns is stored on the node.
            WorkspaceTreeNode.Update.UpdateRevisionInfo(
                wkTreeNode,
                TreeRevisionInfoCacheFactory.Get().Add(wkTreeNode.RepSpec, newRevInfo));
        }

        void OverrideInChangesTree(MountPointId mountId, TreeChangedNode changedNode)
        {
            // Changed nodes carry their xlink directly, so the xlink mount id is built without the
            // lookup used for workspace nodes.
            if (changedNode.Xlinked)
                mountId = MountPointId.BuildForXlink(changedNode.Xlink.GUID, mountId);

            if (!mCache.ContainsKey(mountId))
                return;

            UpdateChangedTreeNodeIfNeeded(mountId, changedNode);

            if (!changedNode.HasChildren)
                return;

            foreach (TreeChangedNode childChangedNode in changedNode.Children)
            {
                if (!IsDirectory(childChangedNode.RevInfo))
                    continue;

                OverrideInChangesTree(mountId, childChangedNode);
            }
        }

        void UpdateChangedTreeNodeIfNeeded(
            MountPointId mountId, TreeChangedNode changedNode)
        {
            // The changes tree root is not required to be a directory; only a node with no
            // revision info is skipped.
            if (changedNode.RevInfo == null)
                return;

            RevisionInfo newRevInfo;
            if (!TryGetNewRevision(mountId, changedNode.RevInfo, out newRevInfo))
                return;

            changedNode.UpdateRevisionInfo(newRevInfo);
        }

        void BuildTreeCache(MountPointId mountId, TreeNode tree)
        {
            Dictionary<long, RevisionInfo> treeCache;
            if (!mCache.TryGetValue(mountId, out treeCache))
            {
                treeCache = new Dictionary<long, RevisionInfo>();
                mCache[mountId] = treeCache;
            }

            BuildTreeCache(treeCache, tree);
        }

        void BuildTreeCache(Dictionary<long, RevisionInfo> cache, TreeNode tree)
        {
            // A node without RevInfo ends indexing for its whole subtree.
            if (tree.RevInfo == null)
                return;

            // Files and directories are both indexed, although only directories are overridden.
            cache[tree.RevInfo.ItemId] = tree.RevInfo;

            if (!tree.HasChildren)
                return;

            foreach (TreeNode childTree in tree.Children)
            {
                BuildTreeCache(cache, childTree);
            }
        }

        bool IsDirectory(RevisionInfo revInfo)
        {
            if (revInfo == null)
                return false;

            return revInfo.Type == EnumRevisionType.enDirectory;
        }

        bool TryGetNewRevision(MountPointId mountId, RevisionInfo revInfo,
            out RevisionInfo newRevInfo)
        {
            newRevInfo = null;
            if(revInfo == null)
                return false;

            Dictionary<long, RevisionInfo> mountCache;
            if (!mCache.TryGetValue(mountId, out mountCache))
                return false;

            if (!mountCache.TryGetValue(revInfo.ItemId, out newRevInfo))
                return false;

            // Example: item 12 indexed with revision id 40 while the node holds revision 35 gives
            // true. Equal ids give false, so unchanged nodes are left alone.
            return (revInfo.Id != newRevInfo.Id);
        }

        /// <summary>
        /// For each mount, maps item id to the server-side revision info for that item.
        /// </summary>
        readonly Dictionary<MountPointId, Dictionary<long, RevisionInfo>>
            mCache = new Dictionary<MountPointId, Dictionary<long, RevisionInfo>>();
    }
}
