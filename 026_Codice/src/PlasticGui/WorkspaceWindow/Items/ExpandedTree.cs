/*
 * Builds a lazily expanded tree of a workspace that merges controlled items from
 * Plastic.API.GetWorkspaceTree with entries read from disk through FsReader. Reload creates and
 * expands the root; other nodes are expanded when GetChild, GetChildrenCount or
 * GetNodeFromRelativePath first reach them and they are not yet expanded. Each directory expansion
 * adds controlled children where the node is controlled or a symlink, then disk entries, then
 * sorts with the comparer and direction last stored by Sort. For dynamic workspaces, file sizes
 * are computed through a thread waiter, and a redraw callback runs afterwards.
 * GetSelectedGroupInfo folds a selection into flags and common filter values.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.Locks;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class ExpandedTree : IPlasticTree
    {
        /// <summary>
        /// The directory separator is derived once from the workspace client path and is then used
        /// to split relative paths and to build child paths during expansion.
        /// </summary>
        public ExpandedTree(
            WorkspaceInfo wkInfo,
            LockStatusCache lockStatusCache,
            Action redrawStatusColumnAction)
        {
            mWkInfo = wkInfo;
            mLockStatusCache = lockStatusCache;
            mDirectorySeparator = WorkspacePath.GetDirectorySeparator(
                mWkInfo.ClientPath);
            mRedrawStatusColumnAction = redrawStatusColumnAction;
        }

        /// <summary>
        /// Replaces the whole root with a freshly built and expanded one; until this runs,
        /// mRootNode is null and most members cannot be used.
        /// </summary>
        public void Reload()
        {
            mRootNode = CreateRootNode();
        }

        public ExpandedTreeNode GetRootNode()
        {
            return mRootNode;
        }

        /// <summary>
        /// The parent is expanded first so that the index refers to its loaded and sorted children.
        /// The child's branch is queued so that GetBranchName can later find its name in
        /// BranchInfoCache.
        /// </summary>
        public ExpandedTreeNode GetChild(ExpandedTreeNode parent, int index)
        {
            ExpandNodeIfNotExpanded(parent);

            ExpandedTreeNode child = parent.GetChild(index);

            QueueBranchLoadIfNecessary(child);

            return child;
        }

        /// <summary>
        /// Unlike the index overload, this does not queue a branch load for the child it returns.
        /// </summary>
        public ExpandedTreeNode GetChild(ExpandedTreeNode parent, string name)
        {
            ExpandNodeIfNotExpanded(parent);

            return parent.GetChild(name);
        }

        public void ExpandNodeIfNotExpanded(ExpandedTreeNode node)
        {
            if (node.Expanded())
                return;

            ExpandNode(node);
        }

        /// <summary>
        /// Clearing first and calling ExpandNode directly skips the Expanded check, so the node is
        /// read again from the workspace tree and from disk.
        /// </summary>
        public void ReloadNode(ExpandedTreeNode node)
        {
            node.ClearChildren();

            ExpandNode(node);
        }

        public void QueueBranchLoadIfNecessary(ExpandedTreeNode node)
        {
            // Private items have no revision and therefore no branch to load.
            if (node.ControlledNode == null)
                return;

            BranchInfoCache.QueueBranchToLoad(
                node.ControlledNode.RepSpec, node.ControlledNode.RevInfo.BranchId);
        }

        public int GetChildrenCount(ExpandedTreeNode node)
        {
            if (node == null)
                return 0;

            ExpandNodeIfNotExpanded(node);

            return node.GetChildrenCount();
        }

        /// <summary>
        /// Every ancestor on the path is expanded as a side effect. For example, with '/' as
        /// separator, "src/a.cs" splits into "src" and "a.cs": the root is expanded and "src" is
        /// looked up, then "src" is expanded and "a.cs" is looked up. The first missing name yields
        /// null. Empty elements are kept, so the input should be a relative path without a leading
        /// or trailing separator.
        /// </summary>
        public ExpandedTreeNode GetNodeFromRelativePath(string relativePath)
        {
            if (relativePath == "" ||
                relativePath == ".")
                return mRootNode;

            string[] lstPathElems = relativePath.Split(mDirectorySeparator);

            ExpandedTreeNode node = mRootNode;
            foreach (string name in lstPathElems)
            {
                ExpandNodeIfNotExpanded(node);

                node = node.GetChild(name);
                if (node == null)
                    return null;
            }
            return node;
        }

        public string GetFullPath(ExpandedTreeNode node)
        {
            // A null node stands for the root.
            if (node == null)
                return GetFullPath(mRootNode.RelativePath);

            return GetFullPath(node.RelativePath);
        }

        /// <summary>
        /// Returns null for a null node or for a private node, because there is no revision to
        /// compare against.
        /// </summary>
        public DiffInfo GetDiffInfoForDiffWithPrevious(ExpandedTreeNode node)
        {
            if (node == null)
                return null;

            if (node.ControlledNode == null)
                return null;

            string wkFullPath = WorkspacePath.ConcatWorkspacePath(
                mWkInfo.ClientPath,
                node.RelativePath);

            // The spec is the full path, then the cached branch name, then "#" and the changeset.
            // If the branch name is not cached yet, GetBranchName returns empty and the spec is
            // just the path, "#" and the changeset.
            string spec = wkFullPath + GetBranchName(node)
                + "#" + node.ControlledNode.RevInfo.ChangesetToString();

            //by default assume that the diff is with the controlled file

            string left = spec;

            // When the item exists on disk, the left side is the local file instead of the
            // controlled revision.
            if (ExpandedTreeNode.IsOnDisk(node))
                left = wkFullPath;

            string extension = Path.GetExtension(wkFullPath);

            return Plastic.API.BuildDiffInfoForDiffWithPrevious(
                left,
                spec,
                wkFullPath,
                extension,
                mWkInfo);
        }

        /// <summary>
        /// Returns empty both for private nodes and for branches that BranchInfoCache has not
        /// loaded yet, so the result depends on an earlier QueueBranchToLoad having completed.
        /// </summary>
        public static string GetBranchName(ExpandedTreeNode node)
        {
            WorkspaceTreeNode ctrlWk = node.ControlledNode;
            if (ctrlWk == null)
                return string.Empty;

            string branchName;
            if (!BranchInfoCache.TryGetCachedBranchName(
                    ctrlWk.RepSpec, ctrlWk.RevInfo.BranchId, out branchName))
                return string.Empty;

            return branchName;
        }

        public SelectedPathsGroupInfo GetSelectedGroupInfo(
            List<ExpandedTreeNode> nodes)
        {
            // For an empty selection, the default group info is returned and FilterInfo is not
            // assigned.
            if (nodes.Count == 0)
                return new SelectedPathsGroupInfo();

            // The common name, extension and path are seeded from the first node; the loop sets
            // each to null on the first mismatch, and a null value then stays null. For example,
            // names "a.cs", "a.cs", "b.cs" leave CommonName null after the third node.
            SelectedPathsGroupInfo groupInfo = new SelectedPathsGroupInfo();
            groupInfo.FilterInfo = new FilesFilterPatternsInfo();

            groupInfo.SelectedCount = nodes.Count;
            // This starts true and is ANDed per node, so a single node that is not checked out
            // clears it.
            groupInfo.IsCheckedoutEverySelected = true;
            groupInfo.FirstIsControlled = nodes[0].ControlledNode != null;
            groupInfo.FirstIsDirectory = ExpandedTreeNode.IsDirectory(nodes[0]);
            groupInfo.FirstIsXlink =
                XlinkWorkspaceTreeNode.IsXlinkWkNode(nodes[0].ControlledNode);
            groupInfo.FilterInfo.CommonName = ExpandedTreeNode.GetName(nodes[0]);
            groupInfo.FilterInfo.CommonExtension = Path.GetExtension(
                GetFullPath(nodes[0]));
            // The root's relative path is expected to be empty, giving "/".
            groupInfo.FilterInfo.CommonFullPath = "/" + nodes[0].RelativePath;

            foreach (ExpandedTreeNode node in nodes)
            {
                // The root is recognised by comparing relative paths with the root node's.
                groupInfo.IsRootSelected |=
                    mRootNode.RelativePath == node.RelativePath;
                groupInfo.IsAnyPrivateSelected |= node.ControlledNode == null;
                groupInfo.IsAnyAddedSelected |= ExpandedTreeNode.IsAdded(node);
                groupInfo.IsAnyDirectorySelected |=
                    !ExpandedTreeNode.IsSymlink(node) && ExpandedTreeNode.IsDirectory(node);
                groupInfo.IsAnyCheckedinSelected |=
                    IsCheckedin(node);
                groupInfo.IsAnyCheckedoutSelected |=
                    ExpandedTreeNode.IsCheckedout(node);
                groupInfo.IsAnyBinSelected |= ExpandedTreeNode.IsBin(node);
                groupInfo.IsAnyTextSelected |= ExpandedTreeNode.IsText(node);
                groupInfo.IsCheckedoutEverySelected &=
                    ExpandedTreeNode.IsCheckedout(node);
                groupInfo.IsAnyItemOutsideWorkspace |=
                    !ExpandedTreeNode.IsInWorkspace(node);
                groupInfo.HasCutItems = MoveOperation.HasCutItems;
                groupInfo.FilterInfo.IsAnyIgnoredSelected |=
                    ExpandedTreeNode.IsIgnored(mWkInfo, node);
                groupInfo.FilterInfo.IsAnyCloakedSelected |=
                    ExpandedTreeNode.IsCloaked(mWkInfo, node);
                groupInfo.FilterInfo.IsAnyHiddenChangedSelected |=
                    ExpandedTreeNode.IsHiddenChanged(mWkInfo, node);
                if (groupInfo.FilterInfo.CommonName != ExpandedTreeNode.GetName(node))
                    groupInfo.FilterInfo.CommonName = null;
                if (groupInfo.FilterInfo.CommonExtension !=
                        Path.GetExtension(GetFullPath(node)))
                    groupInfo.FilterInfo.CommonExtension = null;
                if (groupInfo.FilterInfo.CommonFullPath != "/" + node.RelativePath)
                    groupInfo.FilterInfo.CommonFullPath = null;
            }

            // This reads the children of the root node, wherever the root is in the selection.
            groupInfo.IsEmptyWorkspace =
                groupInfo.IsRootSelected && mRootNode.GetChildren().Count == 0;

            return groupInfo;
        }

        /// <summary>
        /// Compares the given path with the workspace client path through PathHelper.IsSamePath
        /// rather than by node.
        /// </summary>
        public bool IsRootNode(string path)
        {
            return PathHelper.IsSamePath(mWkInfo.ClientPath, path);
        }

        public string GetRelativePath(string path)
        {
            return WorkspacePath.GetWorkspaceRelativePath(
                mWkInfo.ClientPath, path);
        }

        /// <summary>
        /// The comparer and direction are stored, so every later expansion sorts with them too;
        /// then the already loaded tree is sorted recursively from the root.
        /// </summary>
        public void Sort(string key, bool bAscending)
        {
            mCurrentComparer = new ExpandedNodesComparer(
                mWkInfo, key, mLockStatusCache);
            mIsAscendingSortOrder = bAscending;

            Sort(mRootNode);
        }

        /// <summary>
        /// Unlike GetNodeFromRelativePath, this only walks nodes already loaded, treats null as the
        /// root and drops empty path elements, so leading, trailing or doubled separators are
        /// tolerated.
        /// </summary>
        public ExpandedTreeNode GetNodeFromRelativePathWithoutExpansionForTesting(
            string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath) ||
                relativePath == ".")
                return mRootNode;

            string[] lstPathElems = relativePath.Split(
                new char[] { mDirectorySeparator }, StringSplitOptions.RemoveEmptyEntries);

            ExpandedTreeNode node = mRootNode;

            foreach (string name in lstPathElems)
            {
                node = node.GetChild(name);
                if (node == null)
                    return null;
            }

            return node;
        }

        /// <summary>
        /// Counts the list from GetNodes, which holds only the root, so the result is 1.
        /// </summary>
        int IPlasticTree.GetNodesCount()
        {
            return (this as IPlasticTree).GetNodes().Count;
        }

        List<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            return new List<IPlasticTreeNode>() { mRootNode };
        }

        void IPlasticTree.Filter(Filter filter, List<string> columnNames)
        {
        }

        /// <summary>
        /// The root's branch is queued right away, and the root is expanded before it is returned,
        /// so its children are available at once.
        /// </summary>
        ExpandedTreeNode CreateRootNode()
        {
            WorkspaceTreeNode wkTree = Plastic.API.GetWorkspaceTree(
                mWkInfo, mWkInfo.ClientPath);

            BranchInfoCache.QueueBranchToLoad(wkTree.RepSpec, wkTree.RevInfo.BranchId);

            ExpandedTreeNode rootNode = ExpandedTreeNode.CreateRootNode(wkTree,
                mFsReader.GetFsNodeFromPath(mWkInfo.ClientPath), mWkInfo);

            ExpandNode(rootNode);
            return rootNode;
        }

        /// <summary>
        /// There are three cases. A directory that is a symlink or lies inside one has its path
        /// resolved through Platform.GetPath, gets the controlled children read at that path, then
        /// the disk entries. A private item gets disk entries only, and only if it is a directory.
        /// A controlled item is expanded only when its revision is a directory; it then gets
        /// controlled children and disk entries.
        /// </summary>
        void ExpandNode(ExpandedTreeNode node)
        {
            string fullPath = GetFullPath(node.RelativePath);

            if (ExpandedTreeNode.IsDirectory(node) &&
                (ExpandedTreeNode.IsSymlink(node) || ExpandedTreeNode.IsNodeInsideSymlink(node)))
            {
                fullPath = Platform.GetPath(fullPath);

                ExpandSymlinkDirectoryNode(node, fullPath);

                ExpandDirectoryNode(node, fullPath, mWkInfo);
            }
            else if (node.ControlledNode == null)
            {
                // Private stuff:
                if (!ExpandedTreeNode.IsDirectory(node))
                    return;

                ExpandDirectoryNode(node, fullPath, mWkInfo);
            }
            else
            {
                if (node.ControlledNode.RevInfo.Type !=
                    EnumRevisionType.enDirectory)
                    return;

                ExpandControlledDirectoryNode(node, fullPath);

                ExpandDirectoryNode(node, fullPath, mWkInfo);
            }
        }

        void ExpandSymlinkDirectoryNode(
            ExpandedTreeNode node, string nodeFullPath)
        {
            WorkspaceTreeNode wkTreeNode = Plastic.API.GetWorkspaceTree(
                mWkInfo, nodeFullPath);

            // A null tree at the resolved symlink path leaves the node with disk entries only.
            if (wkTreeNode != null && wkTreeNode.HasChildren)
            {
                node.AddControlledChildren(
                    wkTreeNode.Children, wkTreeNode.ChildrenCount,
                    mDirectorySeparator, mWkInfo);
            }
        }

        void ExpandControlledDirectoryNode(
            ExpandedTreeNode node, string nodeFullPath)
        {
            WorkspaceTreeNode wkTreeNode = Plastic.API.GetWorkspaceTree(
                mWkInfo, nodeFullPath);

            if (wkTreeNode.HasChildren)
            {
                node.AddControlledChildren(
                    wkTreeNode.Children, wkTreeNode.ChildrenCount,
                    mDirectorySeparator, mWkInfo);
            }
        }

        /// <summary>
        /// Sort(node) runs after the disk entries are added, so it sees the merged children and
        /// sorts any loaded descendants as well.
        /// </summary>
        void ExpandDirectoryNode(
            ExpandedTreeNode node,
            string nodeFullPath,
            WorkspaceInfo wkInfo)
        {
            node.AddFSNodes(
                mFsReader.GetNodes(nodeFullPath),
                mDirectorySeparator,
                wkInfo);

            CalculateVfsSizes(node);

            Sort(node);
        }

        /// <summary>
        /// Only dynamic workspaces get these sizes. The first delegate fills VfsFileSize for
        /// non-directory children. The second invokes the redraw callback, if one was given, so the
        /// status column can show the sizes.
        /// </summary>
        void CalculateVfsSizes(ExpandedTreeNode node)
        {
            if (!mWkInfo.IsDynamic)
                return;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(delegate
            {
                foreach (ExpandedTreeNode childNode in node.GetChildren())
                {
                    if (ExpandedTreeNode.IsDirectory(childNode))
                        continue;

                    childNode.VfsFileSize = VfsFileSize.Parse(
                        GetFullPath(childNode));
                }
            },
            delegate
            {
                if (mRedrawStatusColumnAction == null)
                    return;

                mRedrawStatusColumnAction();
            });
        }

        /// <summary>
        /// Recurses through every loaded level; a node without a children list ends that branch.
        /// </summary>
        void Sort(ExpandedTreeNode node)
        {
            List<ExpandedTreeNode> lstChildren = node.GetChildren();

            if (lstChildren == null)
                return;

            Sort(lstChildren);

            foreach (ExpandedTreeNode child in lstChildren)
                Sort(child);
        }

        /// <summary>
        /// Nothing changes until Sort(key, ascending) has set a comparer, so children keep the
        /// order in which they were added. Descending order is an ascending sort followed by a
        /// reverse: [b, a, c] becomes [a, b, c], then [c, b, a].
        /// </summary>
        void Sort(List<ExpandedTreeNode> list)
        {
            if (mCurrentComparer == null)
                return;

            list.Sort(mCurrentComparer);

            if (mIsAscendingSortOrder)
                return;

            list.Reverse();
        }

        /// <summary>
        /// An item counts as checked in only when it is neither checked out nor reported changed
        /// for this workspace.
        /// </summary>
        bool IsCheckedin(ExpandedTreeNode node)
        {
            if (ExpandedTreeNode.IsCheckedout(node))
                return false;

            return !ExpandedTreeNode.IsChanged(mWkInfo, node);
        }

        /// <summary>
        /// An empty or null relative path means the root, whose full path is the client path
        /// itself.
        /// </summary>
        string GetFullPath(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
                return mWkInfo.ClientPath;

            return WorkspacePath.ConcatWorkspacePath(
                mWkInfo.ClientPath, relativePath);
        }

        string GetFullPath(string parentFullPath, string childName)
        {
            return WorkspacePath.ConcatWorkspacePath(
                parentFullPath, childName);
        }

        /// <summary>
        /// Null until Reload builds the tree.
        /// </summary>
        ExpandedTreeNode mRootNode;
        WorkspaceInfo mWkInfo;
        FsReader mFsReader = new FsReader();
        LockStatusCache mLockStatusCache;
        char mDirectorySeparator;
        /// <summary>
        /// Null until Sort(key, ascending) is first called; while null, the private Sort(list) does
        /// nothing.
        /// </summary>
        IComparer<ExpandedTreeNode> mCurrentComparer;
        bool mIsAscendingSortOrder;
        /// <summary>
        /// May be null; CalculateVfsSizes checks it before calling.
        /// </summary>
        readonly Action mRedrawStatusColumnAction;
    }
}
