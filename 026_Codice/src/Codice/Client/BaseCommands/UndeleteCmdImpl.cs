/*
 * Recreates a revision tree on disk and registers it in the workspace as copied items. Undelete
 * refuses an existing target, then fetches the revision tree recursively. With the workspace
 * locked, it checks every node (no xlinks, item not already loaded in the mount) before writing
 * anything. The tree walk then creates directories and queues file downloads, flushes the pending
 * downloads, and records all nodes with one copy operation. The fields are set at the start of
 * Undelete, so every other member depends on it having run first.
 */
using System.IO;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer;
using Codice.CM.Common.Tree;
using Codice.Client.BaseCommands.Merge;

namespace Codice.Client.BaseCommands
{
    public class UndeleteCmdImpl : CmdImpl
    {
        public UndeleteCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        public void Undelete(
            RepositorySpec repSpec, WorkspaceInfo wkInfo,
            RevSpec revInfo, string restorePath)
        {
            mRepInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            mWkInfo = wkInfo;

            // mRepInfo must already be set, because the item handler is obtained for its server.
            InitializeHandlers();

            if (File.Exists(restorePath) || Directory.Exists(restorePath))
                throw new CmClientException("RESTORE_PATH_SHOULD_NOT_EXIST");

            // The mount point comes from the parent directory, since the restore path itself does
            // not exist yet.
            MountPointWithPath mount = GetMountPoint(
                Directory.GetParent(restorePath).FullName);

            TreeNode treeNode = GetRevisionTreeNode(revInfo);

            TransactionManager.Get().LockWorkspace(
                mWkInfo, LockingOperationType.Undelete);

            try
            {
                // The whole subtree is validated before any write, so a rejected tree leaves the
                // disk untouched.
                CheckCanBeUndeleted(mount, treeNode);
                DoUndelete(restorePath, mount, treeNode);
            }
            finally
            {
                // Runs on failure too, including after a partial write, and before the lock is
                // released.
                mWorkspaceTreeHandler.InvalidateItemFinder(mWkInfo);
                TransactionManager.Get().UnlockWorkspace(mWkInfo);
            }
        }

        void DoUndelete(string restorePath, MountPointWithPath mount, TreeNode treeNode)
        {
            // Nodes are collected in pre-order, so each directory comes before its children.
            IList<WorkspaceTreeNode> copiedWkNodes = new List<WorkspaceTreeNode>();
            ProcessNodesToUndelete(restorePath, mount, treeNode, copiedWkNodes);

            // Pending downloads complete before the copy is recorded, so files exist on disk when
            // OpCopy runs.
            GetDownloader().DownloadPending();

            CopyRevisions(copiedWkNodes);
        }

        void ProcessNodesToUndelete(
            string restorePath, MountPointWithPath mount,
            TreeNode treeNode, IList<WorkspaceTreeNode> copiedWkNodes)
        {
            // Child paths are built by appending names. For example, restorePath "/wk/old" with a
            // child "a.txt" gives "/wk/old/a.txt".
            DoCopy(restorePath, treeNode.RevInfo, treeNode.ItemFSProtection, copiedWkNodes);

            if (treeNode.RevInfo.Type != EnumRevisionType.enDirectory)
                return;

            if (treeNode.Children == null)
                return;

            foreach (TreeNode child in treeNode.Children)
            {
                string childRestorePath = Path.Combine(restorePath, child.Name);
                ProcessNodesToUndelete(childRestorePath, mount, child, copiedWkNodes);
            }
        }

        void DoCopy(
            string path, RevisionInfo revisionInfo, int fsProtection,
            IList<WorkspaceTreeNode> copiedWkNodes)
        {
            WorkspaceTreeNode copiedWkNode =
                WorkspaceNodeBuilder.CreateStandardNode(
                    mRepInfo.GetRepSpec(), revisionInfo, null, path, fsProtection);
            copiedWkNodes.Add(copiedWkNode);

            // Directories are created directly with their protection applied; only files go
            // through the downloader.
            if (revisionInfo.Type == EnumRevisionType.enDirectory)
            {
                Directory.CreateDirectory(path);
                BaseServices.SetItemFSProtection(path, true, fsProtection, true);
                return;
            }

            GetDownloader().Download(mItemHandler, copiedWkNode, false);
        }

        void CopyRevisions(IList<WorkspaceTreeNode> copiedWkNodes)
        {
            mOpHandler.OpCopy(copiedWkNodes);
        }

        /// <summary>
        /// Recurses over every child, so one bad descendant rejects the whole undelete.
        /// </summary>
        void CheckCanBeUndeleted(MountPointWithPath mount, TreeNode treeNode)
        {
            CheckXlinkNode(treeNode);

            CheckItemAlreadyLoaded(mount, treeNode.RevInfo.ItemId);

            if (treeNode.Children == null)
                return;

            foreach (TreeNode child in treeNode.Children)
                CheckCanBeUndeleted(mount, child);
        }

        void CheckXlinkNode(TreeNode treeNode)
        {
            if (!XlinkTreeNode.IsXlinkNode(treeNode))
                return;

            throw new CmClientException("UNDELETE_NOT_SUPPORTED");
        }

        /// <summary>
        /// The error names the item's current path, so the user can find where it is already
        /// loaded.
        /// </summary>
        void CheckItemAlreadyLoaded(MountPointWithPath mount, long itemId)
        {
            bool isLoaded = mWorkspaceTreeHandler.IsItemLoaded(mWkInfo, mount, itemId);

            if (!isLoaded)
                return;

            string path = mWorkspaceTreeHandler.GetItemCmPath(mWkInfo, mount, itemId);

            throw new CmException("ITEM_ALREADY_LOADED_ON_TREE", itemId, path);
        }

        TreeNode GetRevisionTreeNode(RevSpec revSpec)
        {
            TreeNode result = RevisionTreeRetriever.GetRevisionTree(
                mRepInfo.Id, revSpec, mItemHandler, TreeOptions.Recursive);

            if (result == null)
                throw new CmException("ITEM_REVISION_CANT_BE_FOUND_ON_CSET");

            return result;
        }

        MountPointWithPath GetMountPoint(string cmpath)
        {
            return mWorkspaceTreeHandler.GetMountPointFromCmPath(mWkInfo, cmpath);
        }

        /// <summary>
        /// Created lazily and then reused, so DownloadPending sees every download that DoCopy
        /// queued.
        /// </summary>
        IMergeDownloader GetDownloader()
        {
            if (mDownloader == null)
            {
                mDownloader = BuildMergeDownloader.ForWorkspace(
                    mWkInfo, ReadOnlySetter.CreateForWorkspace(mWkInfo), null);
            }

            return mDownloader;
        }

        void InitializeHandlers()
        {
            mWorkspaceTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            mItemHandler = CmConnection.Get().GetItemHandler(mRepInfo.Server);
            mOpHandler = CmConnection.Get().GetOperationsHandler();
        }

        IWorkspaceTreeHandler mWorkspaceTreeHandler;
        IItemHandler mItemHandler;
        IOperationsHandler mOpHandler;
        IMergeDownloader mDownloader;
        RepositoryInfo mRepInfo;
        WorkspaceInfo mWkInfo;
    }
}
