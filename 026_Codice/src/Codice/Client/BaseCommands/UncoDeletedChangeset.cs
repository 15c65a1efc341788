/*
 * Answers two questions for undo-checkout: whether a changeset no longer exists, and which head
 * revision to restore for an item. IsDeletedChangeset keeps per-repository results and asks the
 * server only about ids it has not seen; a changeset the server does not return is recorded as
 * deleted, and a found one is recorded as present together with its parent. FillGameUiHeadTree
 * loads the workspace head tree and walks it breadth first, following xlinks as separate mounts.
 * The walk fills the per-mount head revisions that GetRevisionToDownload reads, and marks every
 * changeset it meets as present. GetRevisionToDownload returns null until FillGameUiHeadTree has
 * filled the mount.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.WkTree;
using Codice.Client.GameUI.Trees;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    public class UncoDeletedChangeset : UndoCheckoutCmdImpl.IDeletedChangeset
    {
        public UncoDeletedChangeset(
            IItemHandlerProvider itemHandlerProvider,
            IRepositorySpecResolver repositorySpecResolver,
            IGameUiHeadLoader gameUiHeadLoader)
        {
            mItemHandlerProvider = itemHandlerProvider;
            mRepositorySpecResolver = repositorySpecResolver;
            mGameUiHeadLoader = gameUiHeadLoader;
        }

        bool UndoCheckoutCmdImpl.IDeletedChangeset.IsDeletedChangeset(
            RepositorySpec repSpec,
            long csetId)
        {
            // Changeset 0 is never reported deleted, and it is neither cached nor sent to the
            // server.
            if (csetId == 0)
                return false;

            Dictionary<long, bool> deletedChangesetsInfo = GetDeletedChangesetsInfo(
                repSpec, mDeletedChangesetsInfoByRep);

            bool isDeleted;
            if (deletedChangesetsInfo.TryGetValue(csetId, out isDeleted))
                return isDeleted;

            RepositoryInfo repInfo = mRepositorySpecResolver.GetRepInfo(repSpec);

            ChangesetInfo csetInfo = mItemHandlerProvider.GetItemHandler(repSpec.Server)
                .GetChangesetInfo(repInfo.Id, csetId);

            // A null answer from the server is taken to mean the changeset is gone. The result is
            // cached, so later checks of the same id need no further server call.
            if (csetInfo == null)
            {
                deletedChangesetsInfo.Add(csetId, true);
                return true;
            }

            // Add cannot meet a duplicate here because TryGetValue just missed. The parent uses
            // the indexer because it may already be cached. For example, checking 12 with parent
            // 11 caches both 12 and 11 as present, so a later check of 11 needs no server call.
            deletedChangesetsInfo.Add(csetId, false);
            deletedChangesetsInfo[csetInfo.ParentId] = false;
            return false;
        }

        RevisionInfo UndoCheckoutCmdImpl.IDeletedChangeset.GetRevisionToDownload(
            MountPointId mountId, RepositorySpec repSpec, long itemId)
        {
            // Returns null when no head tree was loaded for this mount, or when the item is not in
            // it.
            Dictionary<long, RevisionInfo> headRevisions;
            if (!mHeadRevisionsByMount.TryGetValue(mountId, out headRevisions))
                return null;

            RevisionInfo revInfo;
            if (headRevisions.TryGetValue(itemId, out revInfo))
                return revInfo;

            return null;
        }

        void UndoCheckoutCmdImpl.IDeletedChangeset.FillGameUiHeadTree(
            WorkspaceInfo wkInfo)
        {
            GameUITreeContent headTreeContent = mGameUiHeadLoader.GetHead(wkInfo);

            RepositorySpec rootRepSpec = headTreeContent.RootRepInfo.GetRepSpec();

            Dictionary<long, bool> deletedChangesetsInfo =
                GetDeletedChangesetsInfo(rootRepSpec, mDeletedChangesetsInfoByRep);

            // The head changeset itself is marked present even if no node in the tree carries it.
            deletedChangesetsInfo[headTreeContent.ChangesetId] = false;

            MountPoint mount = new MountPoint(MountPointId.WORKSPACE_ROOT, rootRepSpec);

            // Mounts are processed one at a time from this queue. FillTreeInfo adds each xlink it
            // meets as a new pending mount, so nested xlinks keep being handled until none remain.
            Queue<PendingMountTree> pendingMounts = new Queue<PendingMountTree>();
            pendingMounts.Enqueue(new PendingMountTree(mount, headTreeContent.Tree));
            while (pendingMounts.Count > 0)
            {
                PendingMountTree pendingMount = pendingMounts.Dequeue();
                FillTreeInfo(pendingMount.Mount, pendingMount.Tree, pendingMounts,
                    mDeletedChangesetsInfoByRep, mHeadRevisionsByMount);
            }
        }

        /// <summary>
        /// Walks one mount's tree breadth first. It records each non-xlink node's revision under
        /// its item id and marks that revision's changeset as present in the mount repository's
        /// cache. Xlink nodes are not walked here; instead each is queued with a mount id built
        /// from the xlink GUID and the current mount id.
        /// </summary>
        static void FillTreeInfo(
            MountPoint mount,
            TreeNode tree,
            Queue<PendingMountTree> pendingMounts,
            Dictionary<RepositorySpec, Dictionary<long, bool>> deletedChangesetsInfoByRep,
            Dictionary<MountPointId, Dictionary<long, RevisionInfo>> headRevisionsByMount)
        {
            Dictionary<long, bool> isDeletedByCsetId = GetDeletedChangesetsInfo(
                mount.RepSpec, deletedChangesetsInfoByRep);

            Dictionary<long, RevisionInfo> headRevisions;
            if (!headRevisionsByMount.TryGetValue(mount.Id, out headRevisions))
            {
                headRevisions = new Dictionary<long, RevisionInfo>();
                headRevisionsByMount.Add(mount.Id, headRevisions);
            }

            // The root is recorded before the loop, since the loop visits only children.
            AddHeadRevision(tree.RevInfo, isDeletedByCsetId, headRevisions);

            if (!tree.HasChildren)
                return;

            Queue<TreeNode> queue = new Queue<TreeNode>();
            queue.Enqueue(tree);

            while (queue.Count > 0)
            {
                TreeNode parentNode = queue.Dequeue();
                foreach (TreeNode childNode in parentNode.Children)
                {
                    // The xlink node's own revision is not recorded in this mount. The node
                    // becomes the root of the queued mount and is recorded there.
                    if (XlinkTreeNode.IsXlinkNode(childNode))
                    {
                        Xlink xlink = XlinkTreeNode.GetXlink(childNode);
                        MountPoint mountXlink = new MountPoint(
                            MountPointId.BuildForXlink(xlink.GUID, mount.Id), xlink.RepSpec);
                        pendingMounts.Enqueue(new PendingMountTree(mountXlink, childNode));
                        continue;
                    }

                    AddHeadRevision(childNode.RevInfo, isDeletedByCsetId, headRevisions);

                    if (!childNode.HasChildren)
                        continue;

                    queue.Enqueue(childNode);
                }
            }
        }

        /// <summary>
        /// Null revisions are skipped. Each item id may appear only once per mount, as
        /// Dictionary.Add throws on a repeated key. A changeset that is already cached keeps its
        /// value, so one recorded as deleted stays true.
        /// </summary>
        static void AddHeadRevision(
            RevisionInfo revInfo,
            Dictionary<long, bool> isDeletedByCsetId,
            Dictionary<long, RevisionInfo> headRevisions)
        {
            if (revInfo == null)
                return;

            headRevisions.Add(revInfo.ItemId, revInfo);

            if (isDeletedByCsetId.ContainsKey(revInfo.Changeset))
                return;

            isDeletedByCsetId[revInfo.Changeset] = false;
        }

        /// <summary>
        /// Returns the repository's cache, creating and registering an empty one on first use, so
        /// the caller always gets a dictionary it can write into.
        /// </summary>
        static Dictionary<long, bool> GetDeletedChangesetsInfo(
            RepositorySpec repSpec,
            Dictionary<RepositorySpec, Dictionary<long, bool>> deletedChangesetsInfoByRep)
        {
            Dictionary<long, bool> deletedChangesetsInfo;
            if (deletedChangesetsInfoByRep.TryGetValue(repSpec, out deletedChangesetsInfo))
                return deletedChangesetsInfo;

            deletedChangesetsInfo = new Dictionary<long, bool>();
            deletedChangesetsInfoByRep.Add(repSpec, deletedChangesetsInfo);
            return deletedChangesetsInfo;
        }

        /// <summary>
        /// Repository specs are equal when their Name matches exactly and their Server matches
        /// ignoring case. The hash uses Name alone, which stays consistent with that equality;
        /// specs that differ only in server casing therefore share one cache.
        /// </summary>
        class RepositorySpecEqualityComparer : IEqualityComparer<RepositorySpec>
        {
            bool IEqualityComparer<RepositorySpec>.Equals(
                RepositorySpec x, RepositorySpec y)
            {
                if (ReferenceEquals(x, y))
                    return true;

                if (x == null || y == null)
                    return false;

                if (x.Name != y.Name)
                    return false;

                return StringComparer.OrdinalIgnoreCase.Equals(x.Server, y.Server);
            }

            int IEqualityComparer<RepositorySpec>.GetHashCode(RepositorySpec obj)
            {
                return obj.Name.GetHashCode();
            }
        }

        /// <summary>
        /// Default loader, which reads the head tree through TreeLoader. The interface allows
        /// another source to be passed to the constructor.
        /// </summary>
        public class GameUiHeadLoader : IGameUiHeadLoader
        {
            GameUITreeContent UncoDeletedChangeset.IGameUiHeadLoader.GetHead(WorkspaceInfo wkInfo)
            {
                return TreeLoader.GetHeadTree(wkInfo);
            }
        }

        /// <summary>
        /// Pairs a mount with the tree node to walk as that mount's root.
        /// </summary>
        class PendingMountTree
        {
            internal readonly MountPoint Mount;
            internal readonly TreeNode Tree;

            internal PendingMountTree(MountPoint mount, TreeNode tree)
            {
                Mount = mount;
                Tree = tree;
            }
        }

        public interface IGameUiHeadLoader
        {
            GameUITreeContent GetHead(WorkspaceInfo wkInfo);
        }

        readonly IItemHandlerProvider mItemHandlerProvider;
        readonly IRepositorySpecResolver mRepositorySpecResolver;
        readonly IGameUiHeadLoader mGameUiHeadLoader;

        readonly Dictionary<RepositorySpec, Dictionary<long, bool>> mDeletedChangesetsInfoByRep =
            new Dictionary<RepositorySpec, Dictionary<long, bool>>(
                new RepositorySpecEqualityComparer());
        /// <summary>
        /// Head revisions per mount, keyed by item id. Within this class they are filled only by
        /// FillGameUiHeadTree and are never cleared.
        /// </summary>
        readonly Dictionary<MountPointId, Dictionary<long, RevisionInfo>> mHeadRevisionsByMount =
            new Dictionary<MountPointId, Dictionary<long, RevisionInfo>>();
    }
}
