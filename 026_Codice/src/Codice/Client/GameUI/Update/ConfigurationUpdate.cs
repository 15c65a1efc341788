/*
 * Applies a reconfiguration tree to the workspace. Loaded but unchecked nodes are removed from
 * disk and from the workspace tree, and checked but unloaded nodes are created or downloaded. Run
 * counts totals for progress, locks the workspace, and walks the tree depth-first, reading each
 * directory's disk entries once through ChildrenFsNodes. It then flushes pending downloads, and
 * once locked it always saves the workspace tree, stores the fully checked directories and
 * unlocks. Per-item failures become progress errors instead of stopping the walk, and cancellation
 * is checked at every node.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.DataStore.Configuration;

namespace Codice.Client.GameUI.Update
{
    /// <summary>
    /// Client paths of the items loaded and unloaded by one Run, in walk order.
    /// </summary>
    public class ConfigurationUpdatedItems
    {
        public List<string> LoadedItems = new List<string>();
        public List<string> UnloadedItems = new List<string>();
    }

    public class ConfigurationUpdate
    {
        /// <summary>
        /// Creates its own UpdateProgress and has no fully checked directories to save.
        /// </summary>
        public ConfigurationUpdate(
            WorkspaceInfo wkInfo, IUpdateDownloader downloader)
            : this(wkInfo, downloader, null, new UpdateProgress())
        {
        }

        public ConfigurationUpdate(
            WorkspaceInfo wkInfo, IUpdateDownloader downloader, UpdateProgress progress)
            : this(wkInfo, downloader, null, progress)
        {
        }

        public ConfigurationUpdate(
            WorkspaceInfo wkInfo,
            IUpdateDownloader downloader,
            List<FullyCheckedDirectory> fullyCheckedDirs,
            UpdateProgress progress)
        {
            mWkInfo = wkInfo;
            mDiskUpdater = new DiskUpdater(downloader, progress);
            mFullyCheckedDirs = fullyCheckedDirs;
            mProgress = progress;
        }

        public ConfigurationUpdatedItems Run(ConfigurationTreeNode reconfigurationTree)
        {
            // An empty tree still saves the fully checked directories and sets zero totals, so
            // progress can finish. It returns null without locking the workspace.
            if (reconfigurationTree == null
                || !reconfigurationTree.HasChildren)
            {
                SaveFullyCheckedDirectories();
                mProgress.SetTotals(0, 0, 0);
                return null;
            }

            // Cancelling before the start returns null with no lock taken and nothing saved.
            if (mProgress.IsCanceled)
                return null;

            InitializeUpdateOperation();

            ConfigurationUpdatedItems updateReport = new ConfigurationUpdatedItems();
            try
            {
                SetUpdateProgressTotals(mProgress, reconfigurationTree);

                // The root is given FsNode.Missing as its disk entry. Every other node gets its
                // entry from its parent directory's listing.
                WalkReconfigurationTree(
                    mWkInfo.ClientPath,
                    reconfigurationTree,
                    FsNode.Missing,
                    updateReport);

                // Downloads started by DiskUpdater.DownloadFileOnDisk go through this downloader,
                // and DownloadPending is called before the report is returned.
                mDiskUpdater.Downloader.DownloadPending();

                return updateReport;
            }
            finally
            {
                // Runs even if the walk or the downloads throw, so the lock taken in
                // InitializeUpdateOperation is always released.
                EndUpdateOperation();
            }
        }

        void WalkReconfigurationTree(
            string path,
            ConfigurationTreeNode node,
            FsNode fsNode,
            ConfigurationUpdatedItems updateReport)
        {
            if (mProgress.IsCanceled)
                return;

            // Unloading a non-root node removes its whole subtree through DiskUpdater, so its
            // children are not walked. The root is never unloaded, but one applied operation is
            // counted for it to match what SetUpdateProgressTotals counted, and the walk goes on
            // into its children.
            if (IsUnloadOperation(node))
            {
                if (!IsRootNode(path))
                {
                    Unload(path, node, fsNode);
                    updateReport.UnloadedItems.Add(path);
                    return;
                }

                //NOTE: this is a hack to count the total number of
                //update changes accurately, so we can show the progress
                //properly to the user.
                mProgress.AddAppliedOperation();
            }

            // Load and unload cannot both hold for a node, since their flags are opposite. After a
            // load the walk continues, so a newly created directory gets its checked children.
            if (IsLoadOperation(node))
            {
                Load(path, node, fsNode);
                updateReport.LoadedItems.Add(path);
            }

            if (!node.HasChildren)
                return;

            // One listing per directory, shared by all its children and cleared once they are
            // done.
            ChildrenFsNodes children = new ChildrenFsNodes(path, mFSReader);

            string childPath;
            foreach (ConfigurationTreeNode child in node.Children)
            {
                childPath = WorkspacePath.ConcatWorkspacePath(
                    path, child.Name, Path.DirectorySeparatorChar);

                WalkReconfigurationTree(
                    childPath, child,
                    children.GetFsNode(child.Name),
                    updateReport);
            }

            children.Clear();
        }

        void InitializeUpdateOperation()
        {
            TransactionManager.Get().LockWorkspace(mWkInfo, LockingOperationType.Update);
        }

        void EndUpdateOperation()
        {
            // The workspace tree is saved before the unlock, so changes from UpdateNode and
            // DeleteWorkspaceRevisions are persisted while the workspace is still locked.
            mWkTreeHandler.SetAsGameUIWorkspace(mWkInfo);
            mWkTreeHandler.SaveTree(mWkInfo);
            SaveFullyCheckedDirectories();
            TransactionManager.Get().UnlockWorkspace(mWkInfo);
        }

        void SaveFullyCheckedDirectories()
        {
            if (mFullyCheckedDirs == null)
                return;

            FullyCheckedDirectoriesStorage.Save(
                mWkInfo, mFullyCheckedDirs);
        }

        void Unload(
            string path, ConfigurationTreeNode node, FsNode fsNode)
        {
            if (path == mWkInfo.ClientPath)
                return;

            try
            {
                mDiskUpdater.UnloadFromDisk(path, node, fsNode);
                UnloadWorkspaceRevision(path, node);
            }
            catch (Exception ex)
            {
                // A failure affects only this path. The error is recorded and the walk continues
                // with the next sibling.
                mProgress.AddErrorMessage(path, ex);
            }
        }

        void Load(string path, ConfigurationTreeNode node, FsNode fsNode)
        {
            try
            {
                // A directory is made to exist on disk, recorded in the workspace tree and counted
                // as one applied operation.
                if (node.IsDirectory)
                {
                    mDiskUpdater.LoadDirectoryOnDisk(
                        path, fsNode, node.ItemFsProtection);
                    LoadWorkspaceRevision(path, node);
                    mProgress.AddAppliedOperation();
                    return;
                }

                // An existing file matching the revision is kept. TryPreserveFile refreshes the
                // node's local info, and its size is reported as not needing download.
                if (mDiskUpdater.TryPreserveFile(path, node, fsNode))
                {
                    LoadWorkspaceRevision(path, node);
                    mProgress.SetFileUneededToDownload(node.RevInfo.Size);
                    return;
                }

                mDiskUpdater.DownloadFileOnDisk(
                    node.RepSpec, node.RevInfo, path, fsNode, node.ItemFsProtection);
            }
            catch (Exception ex)
            {
                mProgress.AddErrorMessage(path, ex);
            }
        }

        void UnloadWorkspaceRevision(
            string path,
            ConfigurationTreeNode node)
        {
            mWkTreeHandler.DeleteWorkspaceRevisions(
                mWkInfo, new string[] { path }); // paths could not exist!!!
        }

        void LoadWorkspaceRevision(
            string path,
            ConfigurationTreeNode node)
        {
            // The workspace node is built from the configuration node, including any LocalInfo
            // that TryPreserveFile just set.
            mWkTreeHandler.UpdateNode(
                mWkInfo,
                Codice.Client.Common.WkTree.WorkspaceNodeBuilder.CreateNode(
                    node.RepSpec, node.RevInfo, node.LocalInfo,
                    path, node.ItemFsProtection, node.Xlink));
        }

        bool IsLoadOperation(ConfigurationTreeNode node)
        {
            return !node.IsLoaded && node.IsChecked;
        }

        bool IsUnloadOperation(ConfigurationTreeNode node)
        {
            return node.IsLoaded && !node.IsChecked;
        }

        bool IsRootNode(string path)
        {
            return path == mWkInfo.ClientPath;
        }

        /// <summary>
        /// Uses an explicit stack over the whole tree, children of unloaded nodes included, unlike
        /// the walk. Example: an unloaded directory whose two files are also loaded and unchecked
        /// counts 3 operations, matching the one-per-file plus one-per-directory counting in
        /// DiskUpdater.UnloadDirectoryFromDisk.
        /// </summary>
        void SetUpdateProgressTotals(
            UpdateProgress progress, ConfigurationTreeNode reconfigurationTree)
        {
            long totalBytes = 0;
            int totalFileUpdates = 0, totalOperations = 0;

            Stack<ConfigurationTreeNode> stackOfNodes = new Stack<ConfigurationTreeNode>();
            stackOfNodes.Push(reconfigurationTree);

            while (stackOfNodes.Count > 0)
            {
                ConfigurationTreeNode node = stackOfNodes.Pop();
                if (IsUnloadOperation(node))
                    totalOperations++;

                if (IsLoadOperation(node))
                {
                    totalOperations++;

                    // Only files add to the file count and the byte total. Directories count just
                    // as operations.
                    if (!node.IsDirectory)
                    {
                        totalFileUpdates++;
                        totalBytes += node.RevInfo.Size;
                    }
                }

                if (!node.HasChildren)
                    continue;

                foreach (ConfigurationTreeNode child in node.Children)
                    stackOfNodes.Push(child);
            }

            progress.SetTotals(totalBytes, totalFileUpdates, totalOperations);
        }

        WorkspaceInfo mWkInfo;
        DiskUpdater mDiskUpdater;
        UpdateProgress mProgress;
        List<FullyCheckedDirectory> mFullyCheckedDirs;

        /// <summary>
        /// One reader shared by all ChildrenFsNodes instances created during the walk.
        /// </summary>
        FsReader mFSReader = new FsReader();
        /// <summary>
        /// The tree handler is obtained once, at construction, and used for every workspace node
        /// update and for the final save.
        /// </summary>
        IWorkspaceTreeHandler mWkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
    }
}
