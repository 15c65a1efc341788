/*
 * Registers an existing directory as a workspace loaded with a given changeset. Create fetches the
 * changeset's full tree from the server, counts files and bytes for Progress, then walks the tree
 * breadth-first alongside the directory on disk, hashing local files to decide what local info
 * each workspace node gets. Only then is the workspace created on the server and its content and
 * selector saved; a failure at that stage deletes the new workspace again. Progress is updated
 * throughout and can be polled through its locked getters.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common.WkTree;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Sync
{
    public static class CreateWorkspaceFromCollab
    {
        /// <summary>
        /// Every getter and setter takes mLock, so each single value is read consistently, though
        /// reading two properties one after another is not one snapshot.
        /// </summary>
        public class Progress
        {
            public Status CurrentStatus
            {
                get
                {
                    lock (mLock)
                    {
                        return mStatus;
                    }
                }
            }

            public long TotalSize
            {
                get
                {
                    lock (mLock)
                    {
                        return mTotalSize;
                    }
                }
            }

            public long ProcessedSize
            {
                get
                {
                    lock (mLock)
                    {
                        return mProcessedSize;
                    }
                }
            }

            public int TotalFiles
            {
                get
                {
                    lock (mLock)
                    {
                        return mTotalFiles;
                    }
                }
            }

            public int ProcessedFiles
            {
                get
                {
                    lock (mLock)
                    {
                        return mProcessedFiles;
                    }
                }
            }

            public string CurrentFile
            {
                get
                {
                    lock (mLock)
                    {
                        return mCurrentFile;
                    }
                }
            }

            /// <summary>
            /// Moves status from Starting to Hashing once totals are known, before the tree walk
            /// begins hashing.
            /// </summary>
            internal void InitTotals(int totalFiles, long totalSize)
            {
                lock (mLock)
                {
                    mTotalFiles = totalFiles;
                    mTotalSize = totalSize;
                    mStatus = Status.Hashing;
                }
            }

            /// <summary>
            /// Called once per file node after it joins the workspace tree, with the revision's
            /// size rather than the size on disk.
            /// </summary>
            internal void AddProcessedFile(long size)
            {
                lock (mLock)
                {
                    mProcessedFiles++;
                    mProcessedSize += size;
                }
            }

            internal void SetCurrentFile(string file)
            {
                lock (mLock)
                {
                    mCurrentFile = file;
                }
            }

            /// <summary>
            /// Forces the counters to their totals; Create calls this only after the workspace
            /// content and selector were saved, so a failed creation leaves the status at Hashing.
            /// </summary>
            internal void SetFinished()
            {
                lock (mLock)
                {
                    mProcessedFiles = mTotalFiles;
                    mProcessedSize = mTotalSize;
                    mStatus = Status.Finished;
                }
            }

            public enum Status
            {
                Starting,
                Hashing,
                Finished
            }

            string mCurrentFile = String.Empty;
            Status mStatus = Status.Starting;
            long mTotalSize;
            long mProcessedSize;
            int mTotalFiles;
            int mProcessedFiles;

            object mLock = new object();
        }

        public static WorkspaceInfo Create(
            string collabWorkspacePath,
            string wkName,
            RepositoryInfo repInfo,
            long loadedCsetId,
            long workingBranchId,
            Progress progress)
        {
            // Normalizes the path for the current platform before it is used for disk reads and
            // the workspace record.
            collabWorkspacePath = Platform.GetPath(collabWorkspacePath);

            // The selector, the changeset tree and the workspace tree are all built before any
            // workspace exists, so errors there, such as an xlink in the tree, leave nothing to
            // clean up.
            string workspaceSelector = GetWorkspaceSelector(
                repInfo, workingBranchId);

            TreeNode serverTree = GetChangesetTree(
                repInfo, loadedCsetId);

            CalculateProgressTotalsFromTree(
                serverTree, out int totalFiles, out long totalSize);

            progress.InitTotals(totalFiles, totalSize);

            WorkspaceTreeNode wtree = GenerateWorkspaceTreeContent(
                collabWorkspacePath, repInfo.GetRepSpec(),
                serverTree, progress);

            // From here a workspace exists on the server, so a failure in the try block must
            // remove it.
            WorkspaceInfo wkInfo = CreateWorkspace(
                collabWorkspacePath, wkName);

            try
            {
                WorkspaceDataStore.Get().SaveCollabWorkspaceContent(
                    wkInfo, wtree, loadedCsetId);

                CmConnection.Get().GetSelectorHandler().SetSelector(
                    wkInfo, workspaceSelector);

                progress.SetFinished();
                return wkInfo;
            }
            catch
            {
                // The cleanup swallows its own errors so that the rethrow reports the original
                // failure.
                TryToDeleteWorkspace(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// Resolves the branch id to its name and builds a smart branch selector for it in the
        /// repository.
        /// </summary>
        static string GetWorkspaceSelector(
            RepositoryInfo repInfo,
            long brId)
        {
            BranchInfo branchInfo = CmConnection.Get().GetBranchHandler(
                repInfo.Server).GetBranchInfo(repInfo.Id, brId);

            return SelectorBuilder.GetSelectorFromSmartBranch(
                repInfo, branchInfo.Name);
        }

        /// <summary>
        /// Pairs each server directory with the same directory on disk: each directory is read from
        /// disk once, through one GetNodesHashed call, and its entries are matched to server
        /// children by name. Returns the root node, which has no local info, an empty name and
        /// protection -1.
        /// </summary>
        static WorkspaceTreeNode GenerateWorkspaceTreeContent(
            string wkPath,
            RepositorySpec repSpec,
            TreeNode serverTree,
            Progress progress)
        {
            WorkspaceTreeNode wkTreeParent = WorkspaceNodeBuilder.CreateStandardNode(
                repSpec,
                serverTree.RevInfo,
                null,
                string.Empty,
                -1);

            // A tree without children yields just the root and skips reading the disk.
            if (!serverTree.HasChildren)
                return wkTreeParent;

            FsReader fsReader = new FsReader();

            Queue<PendingDirInfo> pendingDirInfos =
                new Queue<PendingDirInfo>();

            pendingDirInfos.Enqueue(new PendingDirInfo(
                wkPath,
                serverTree,
                wkTreeParent)
            );

            while (pendingDirInfos.Count > 0)
            {
                PendingDirInfo currentDirInfo = pendingDirInfos.Dequeue();

                Dictionary<string, Codice.Client.Common.FsNode> fsNodeByName =
                    fsReader.GetNodesHashed(currentDirInfo.Path);

                // Sizes the child list from the server count before children are added.
                currentDirInfo.WkNode.InitChildrenWithKnownSize(
                    currentDirInfo.ServerNode.ChildrenCount);

                foreach (TreeNode childTreeNode in currentDirInfo.ServerNode.Children)
                {
                    // A child without revision info is an xlink, which this process rejects.
                    if (childTreeNode.RevInfo == null)
                        throw new NotSupportedException("Xlinks are not supported");

                    // Directories show an empty current file; files show their full disk path.
                    progress.SetCurrentFile(
                        childTreeNode.IsDirectory() ?
                            string.Empty :
                            Path.Combine(currentDirInfo.Path, childTreeNode.Name));

                    WorkspaceTreeNode wkTreeChild =
                        WorkspaceNodeBuilder.CreateStandardNode(
                            repSpec,
                            childTreeNode.RevInfo,
                            CalculateFileLocalInfo(
                                currentDirInfo.Path,
                                childTreeNode.Name,
                                childTreeNode.RevInfo,
                                fsNodeByName),
                            childTreeNode.Name,
                            childTreeNode.ItemFSProtection);

                    WorkspaceTreeNode.Raw.AddChild(
                        currentDirInfo.WkNode, wkTreeChild);

                    if (!childTreeNode.IsDirectory())
                        progress.AddProcessedFile(childTreeNode.RevInfo.Size);

                    // Only directories with children are queued, so empty directories are never
                    // read from disk.
                    if (!childTreeNode.HasChildren)
                        continue;

                    pendingDirInfos.Enqueue(new PendingDirInfo(
                        Path.Combine(currentDirInfo.Path, childTreeNode.Name),
                        childTreeNode,
                        wkTreeChild));
                }
            }

            return wkTreeParent;
        }

        /// <summary>
        /// Returns null for directories. For a file, the disk modification time is recorded only
        /// when a non-directory entry of that name exists with the same size and the same content
        /// hash as the revision; in every other case the revision's own timestamp is used. A
        /// 10-byte disk file against a 12-byte revision takes the revision timestamp without being
        /// hashed.
        /// </summary>
        static FileLocalInfo CalculateFileLocalInfo(
            string parentPath,
            string name,
            RevisionInfo revInfo,
            Dictionary<string, Codice.Client.Common.FsNode> fsNodeByName)
        {
            if (revInfo.Type == EnumRevisionType.enDirectory)
                return null;

            Codice.Client.Common.FsNode fsNode;
            if (fsNodeByName == null ||
                !fsNodeByName.TryGetValue(name, out fsNode) ||
                fsNode.IsDir)
            {
                return new FileLocalInfo(revInfo.UtcTimeStamp, revInfo.Size, revInfo.Hash);
            }

            // Comparing sizes first avoids hashing files that already differ.
            if (fsNode.Size != revInfo.Size)
            {
                return new FileLocalInfo(revInfo.UtcTimeStamp, revInfo.Size, revInfo.Hash);
            }

            // Reads the local file to compute its hash for comparison with the revision's hash.
            string hash = BaseServices.CalcHashCode(
                Path.Combine(parentPath, name));

            if (!hash.Equals(revInfo.Hash))
            {
                return new FileLocalInfo(revInfo.UtcTimeStamp, revInfo.Size, revInfo.Hash);
            }

            return new FileLocalInfo(fsNode.LastModifiedUtc, revInfo.Size, revInfo.Hash);
        }

        /// <summary>
        /// Asks the server to register the workspace at the given path; if it reports one already
        /// exists, this throws outside Create's try block, so the existing workspace is not
        /// deleted.
        /// </summary>
        static WorkspaceInfo CreateWorkspace(
            string collabWorkspacePath, string wkName)
        {
            WorkspaceInfo wkInfo = new WorkspaceInfo(wkName, collabWorkspacePath);

            bool bAlreadyExist;
            wkInfo = CmConnection.Get().GetWorkspaceHandler().CreateWorkspace(
                wkInfo, false, out bAlreadyExist);

            if (bAlreadyExist)
                throw new CmClientException(
                    "WK_ALREADY_EXISTS", wkInfo.Name, wkInfo.ClientPath);

            return wkInfo;
        }

        /// <summary>
        /// Loads the whole changeset tree from the root in one recursive request. A missing tree
        /// throws with an identifier built as changeset@repository@server, such as 42@code@srv.
        /// </summary>
        static TreeNode GetChangesetTree(RepositoryInfo repInfo, long csetId)
        {
            SerializedTreeNode serStNode = CmConnection.Get().GetItemHandler(repInfo.Server).
                GetChangesetTree(repInfo.Id, csetId, "/", TreeOptions.Recursive);

            if (serStNode == null || serStNode.Data == null)
            {
                throw new CmClientException(
                    "CSET_TREE_CANNOT_BE_LOADED",
                    string.Format("{0}@{1}@{2}",
                        csetId,
                        repInfo.Name,
                        repInfo.Server));
            }

            return serStNode.Data;
        }

        /// <summary>
        /// Counts the same nodes that the tree walk later reports to AddProcessedFile: every
        /// non-directory node, summing revision sizes, while directories are only descended into.
        /// The stack gives depth-first order, which does not affect the totals. An xlink here
        /// throws before anything is hashed.
        /// </summary>
        static void CalculateProgressTotalsFromTree(
            TreeNode tree, out int totalFiles, out long totalSize)
        {
            totalFiles = 0;
            totalSize = 0;

            if (!tree.HasChildren)
                return;

            Stack<TreeNode> pendingNodes = new Stack<TreeNode>();
            pendingNodes.Push(tree);

            while (pendingNodes.Count > 0)
            {
                TreeNode currentNode = pendingNodes.Pop();

                foreach (TreeNode treeChild in currentNode.Children)
                {
                    if (treeChild.RevInfo == null)
                        throw new NotSupportedException("Xlinks are not supported");

                    if (!treeChild.IsDirectory())
                    {
                        totalFiles++;
                        totalSize += treeChild.RevInfo.Size;
                        continue;
                    }

                    if (!treeChild.HasChildren)
                        continue;

                    pendingNodes.Push(treeChild);
                }
            }
        }

        /// <summary>
        /// Deletes the workspace record without letting an error escape; a failure is only logged
        /// as a warning.
        /// </summary>
        static void TryToDeleteWorkspace(WorkspaceInfo wkInfo)
        {
            try
            {
                CmConnection.Get().GetWorkspaceHandler().DeleteWorkspace(wkInfo, false);
            }
            catch (Exception ex)
            {
                mLog.WarnFormat(
                    "Workspace {0} cannot be deleted. Error: {1}", wkInfo.ClientPath, ex.Message);
            }
        }

        /// <summary>
        /// One queued directory: its disk path, its server tree node and the workspace node its
        /// children are attached to.
        /// </summary>
        struct PendingDirInfo
        {
            internal PendingDirInfo(
                string path,
                TreeNode serverNode,
                WorkspaceTreeNode wkNode)
            {
                Path = path;
                ServerNode = serverNode;
                WkNode = wkNode;
            }

            internal readonly string Path;
            internal readonly TreeNode ServerNode;
            internal readonly WorkspaceTreeNode WkNode;
        }

        /// <summary>
        /// Shared logger named Collab, used for cleanup warnings.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("Collab");
    }
}
