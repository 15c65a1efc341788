/*
 * Wraps one workspace item for the tree view. A node holds a controlled WorkspaceTreeNode, a
 * private FsNode found on disk, or both. Children load lazily through AddControlledChildren and
 * then AddFSNodes, which attaches disk entries to controlled children with the same name. Static
 * helpers derive each column's text, the icon and the sort comparisons from that pair, reading
 * revision info, the lock status cache, the global filters and the disk. Which part is set decides
 * most answers, and disk checks resolve symlinks when the node or a node above it is one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class ExpandedTreeNode : IPlasticTreeNode
    {
        /// <summary>
        /// Icon kinds returned by GetIconType; Locked and Retained come from the lock status cache
        /// and take precedence over every other kind.
        /// </summary>
        public enum IconType
        {
            ChangedFile,
            CheckedOutDirectory,
            CheckedOutFile,
            ControlledDirectory,
            ControlledFile,
            DeletedDirectory,
            DeletedFile,
            Directory,
            File,
            IgnoredDirectory,
            IgnoredFile,
            Locked,
            Retained
        }

        /// <summary>
        /// Disk entry for the item; FsNode.Missing means nothing is on disk, which IsOnDisk tests
        /// and IsDeleted sets once the item is found gone.
        /// </summary>
        FsNode PrivateNode = FsNode.Missing;

        /// <summary>
        /// Path relative to the workspace root; the empty string marks the root node, as IsRootNode
        /// checks.
        /// </summary>
        public string RelativePath;
        public WorkspaceInfo WkInfo;
        public WorkspaceTreeNode ControlledNode;

        public VfsFileSize VfsFileSize;
        public object Tag;

        /// <summary>
        /// Null until children are loaded; Expanded and the interface child count treat null as not
        /// yet loaded.
        /// </summary>
        List<ExpandedTreeNode> mChildren;
        readonly ExpandedTreeNode mParent;

        /// <summary>
        /// An unloaded directory reports one child so it counts as having children before they are
        /// loaded; a loaded node reports the real count, which may be zero.
        /// </summary>
        int IPlasticTreeNode.GetChildrenCount()
        {
            if (mChildren == null)
                return IsDirectory(this) ? 1 : 0;

            return mChildren.Count;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return mParent;
        }

        IList<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            if (mChildren == null)
                return null;

            // Returns a new list of the same nodes cast to the interface, whereas the public
            // GetChildren hands out the field itself.
            return mChildren.Cast<IPlasticTreeNode>().ToList();
        }

        /// <summary>
        /// Compares the identifier against each localized column header in turn and returns that
        /// column's text; an unknown column yields the empty string.
        /// </summary>
        public static string GetColumnText (
            WorkspaceInfo wkInfo,
            ExpandedTreeNode node,
            LockStatusCache lockStatusCache,
            string columnIdentifier)
        {
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn))
            {
                string name = GetName(node);

                // The root has an empty name, so it shows the workspace client path instead.
                if (string.IsNullOrEmpty(name))
                    return wkInfo.ClientPath;

                return name;
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn))
            {
                return GetStatus(wkInfo, node, lockStatusCache);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn))
            {
                return GetSizeString(node);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.TypeColumn))
            {
                return GetNodeType(node);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))
            {
                return ExpandedTree.GetBranchName(node);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
            {
                return GetChangesetColumnText(node);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn))
            {
                return GetOwner(node);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn))
            {
                return GetTimeStampString(node);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn))
            {
                return GetRepository(node);
            }

            return string.Empty;
        }

        public static bool IsDirectory(ExpandedTreeNode node)
        {
            // && binds tighter than ||, so this is a directory revision, or a symlink revision
            // whose resolved target exists as a directory.
            if (node.ControlledNode != null)
                return node.ControlledNode.RevInfo.Type == EnumRevisionType.enDirectory ||
                    node.ControlledNode.RevInfo.Type == EnumRevisionType.enSymLink &&
                    DirectoryExistsResolvingSymlinks(node);

            // A private item counts when its disk entry says directory or when its path, resolved
            // through symlinks, exists as a directory.
            return node.PrivateNode.IsDir || DirectoryExistsResolvingSymlinks(node);
        }

        static bool DirectoryExistsResolvingSymlinks(ExpandedTreeNode node)
        {
            // A symlink, or any node below one, is checked at the path returned by GetSymLinkPath
            // rather than at the raw workspace path.
            if (IsSymlink(node) || IsNodeInsideSymlink(node))
                return System.IO.Directory.Exists(
                    Codice.Client.Common.Platform.GetSymLinkPath(node.GetFullPath()));

            return System.IO.Directory.Exists(node.GetFullPath());
        }

        public static bool IsRootNode(ExpandedTreeNode node)
        {
            return node.RelativePath == "";
        }

        public static bool IsSymlink(ExpandedTreeNode node)
        {
            // The controlled revision type takes precedence; only private items consult the disk
            // entry.
            return node.ControlledNode != null ?
                node.ControlledNode.RevInfo.Type == EnumRevisionType.enSymLink :
                node.PrivateNode.IsSymlink;
        }

        public static RepositorySpec GetRepositorySpec(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return null;

            return node.ControlledNode.RepSpec;
        }

        public static IconType GetIconType (
            WorkspaceInfo wkInfo,
            LockStatusCache lockStatusCache,
            ExpandedTreeNode node)
        {
            IconType iconType;

            // The lock check runs first, so a locked or retained item shows that icon whatever its
            // directory or change state.
            if (TryGetLockStatusIcon(lockStatusCache, node, out iconType))
                return iconType;

            if (IsDirectory(node))
                return GetDirectoryIconType(wkInfo, node);

            // Reached only when IsDirectory is false, so GetSymlinkIconType checks the resolved
            // target path again to choose between directory and file icons.
            if (IsSymlink(node))
                return GetSymlinkIconType(wkInfo, node);

            return GetFileIconType(wkInfo, node);
        }

        /// <summary>
        /// The empty relative path makes this node the root; it keeps both the root tree node and
        /// its disk entry.
        /// </summary>
        internal static ExpandedTreeNode CreateRootNode(
            WorkspaceTreeNode root, FsNode fsNode, WorkspaceInfo wkInfo)
        {
            ExpandedTreeNode res = new ExpandedTreeNode("",
                root, null, wkInfo);
            res.PrivateNode = fsNode;
            return res;
        }

        public bool Expanded()
        {
            // Anything that is not a directory counts as expanded, and a directory only once its
            // child list exists; controlled symlinks take the first branch and always report
            // expanded.
            if (ControlledNode != null)
            {
                if (ControlledNode.RevInfo.Type != EnumRevisionType.enDirectory)
                    return true;
                return mChildren != null;
            }

            if (!PrivateNode.IsDir)
                return true;
            return mChildren != null;
        }

        /// <summary>
        /// Unlike the interface count, this returns 0 for an unloaded directory.
        /// </summary>
        internal int GetChildrenCount()
        {
            if (mChildren != null)
                return mChildren.Count;

            return 0;
        }

        internal ExpandedTreeNode GetChild(int index)
        {
            // Out-of-range indices return null instead of throwing.
            if (index >= mChildren.Count || index < 0)
                return null;

            return mChildren[index];
        }

        internal ExpandedTreeNode GetChild(string name)
        {
            if (mChildren == null || mChildren.Count == 0)
                return null;

            // Linear scan that compares names with PathHelper.IsSameName; the first match wins.
            foreach (ExpandedTreeNode child in mChildren)
            {
                string childName = GetName(child);

                if (PathHelper.IsSameName(childName, name))
                    return child;
            }

            return null;
        }

        internal void AddControlledChildren(
            IEnumerable<WorkspaceTreeNode> children,
            int childrenCount,
            char directorySeparator,
            WorkspaceInfo wkInfo)
        {
            // The capacity hint applies only when the list is created; children are appended, so
            // existing entries stay until ClearChildren.
            if (mChildren == null)
                mChildren = new List<ExpandedTreeNode>(childrenCount);

            foreach (WorkspaceTreeNode child in children)
            {
                // Each child's relative path is this node's path joined with the child's name, as
                // GetRelativePath builds it.
                mChildren.Add(new ExpandedTreeNode(
                    GetRelativePath(child.Name, directorySeparator), child, this, wkInfo));
            }
        }

        internal void ClearChildren()
        {
            // Returns the node to the unloaded state: Expanded turns false for directories, and
            // the interface count reports one child again.
            mChildren = null;
        }

        internal void AddFSNodes(
            IList<FsNode> children, char directorySeparator, WorkspaceInfo wkInfo)
        {
            // The list is created before the null check, so a call with no disk entries still
            // leaves the node loaded with the children it already had.
            if (mChildren == null)
                mChildren = new List<ExpandedTreeNode>();

            if (children == null)
                return;

            List<ExpandedTreeNode> sames = new List<ExpandedTreeNode>();

            foreach (FsNode child in children)
            {
                bool same = false;
                if (mChildren != null)
                {
                    // A disk entry whose name matches an existing child is attached to that child
                    // as its PrivateNode instead of becoming a new node, so an item that is both
                    // controlled and on disk appears once.
                    foreach (ExpandedTreeNode exp in mChildren)
                    {
                        if (PathHelper.IsSameName(
                                child.Name, exp.ControlledNode.Name))
                        {
                            same = true;
                            exp.PrivateNode = child;
                            break;
                        }
                    }
                }

                if (same)
                {
                    continue;
                }

                // Unmatched entries become private children; they are collected apart and added
                // after the loop, so each entry is compared only with the children present before
                // this call.
                sames.Add(new ExpandedTreeNode(
                        GetRelativePath(child.Name, directorySeparator),
                        child, this, wkInfo));

            }

            mChildren.AddRange(sames);
        }

        /// <summary>
        /// Orders directories before files, then controlled before private, and only then by name
        /// through the comparer; a private folder sorts before a controlled file, and a controlled
        /// file before a private file.
        /// </summary>
        internal int CompareItem(IComparer comparer, ExpandedTreeNode y)
        {
            if (IsDirectory(this) && !IsDirectory(y))
            {
                return -1;
            }

            if (!IsDirectory(this) && IsDirectory(y))
            {
                return 1;
            }

            if (ControlledNode != null && y.ControlledNode == null)
            {
                return -1;
            }

            if (ControlledNode == null && y.ControlledNode != null)
            {
                return 1;
            }

            return comparer.Compare(
                GetName(this),
                GetName(y));
        }

        /// <summary>
        /// Compares the full status strings built for the status column, so the order follows the
        /// localized text.
        /// </summary>
        internal int CompareStatus(
            WorkspaceInfo wkInfo, IComparer comparer, ExpandedTreeNode y,
            LockStatusCache lockStatusCache)
        {
            return comparer.Compare(
                GetStatus(wkInfo, this, lockStatusCache),
                GetStatus(wkInfo, y, lockStatusCache));
        }

        internal int CompareSize(IComparer comparer, ExpandedTreeNode y)
        {
            return comparer.Compare(GetSize(this), GetSize(y));
        }

        internal int CompareNodeType(IComparer comparer, ExpandedTreeNode y)
        {
            return comparer.Compare(GetNodeType(this), GetNodeType(y));
        }

        internal int CompareBranchName(IComparer comparer, ExpandedTreeNode y)
        {
            return comparer.Compare (
                ExpandedTree.GetBranchName(this),
                ExpandedTree.GetBranchName(y));
        }

        internal int CompareChangeset(IComparer comparer, ExpandedTreeNode y)
        {
            return comparer.Compare(GetChangeset(this), GetChangeset(y));
        }

        internal int CompareOwner(IComparer comparer, ExpandedTreeNode y)
        {
            return comparer.Compare(GetOwner(this), GetOwner(y));
        }

        /// <summary>
        /// Uses DateTime ordering directly with no comparer; private items compare by disk
        /// modification time and controlled ones by revision time.
        /// </summary>
        internal int CompareTimeStampUtc(ExpandedTreeNode y)
        {
            return GetTimeStampUtc(this).CompareTo(GetTimeStampUtc(y));
        }

        internal int CompareRepository(IComparer comparer, ExpandedTreeNode y)
        {
            return comparer.Compare(GetRepository(this), GetRepository(y));
        }

        /// <summary>
        /// Returns the internal list itself, which is null while the node is unloaded.
        /// </summary>
        public List<ExpandedTreeNode> GetChildren()
        {
            return mChildren;
        }

        internal static bool IsOnDisk(ExpandedTreeNode node)
        {
            return !node.PrivateNode.Equals(FsNode.Missing);
        }

        internal static bool IsText(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return false;

            return node.ControlledNode.RevInfo.Type == EnumRevisionType.enTextFile;
        }

        internal static bool IsBin(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return false;

            return node.ControlledNode.RevInfo.Type == EnumRevisionType.enBinaryFile;
        }

        internal static bool IsCheckedout(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return false;

            return IsCheckedout(node.ControlledNode);
        }

        internal static bool IsAdded(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return false;

            RevisionInfo revInfo = node.ControlledNode.RevInfo;

            if (revInfo == null)
                return false;

            // A controlled item counts as added when its revision id and its parent revision id
            // are both -1.
            return revInfo.Id == -1 && revInfo.ParentId == -1;
        }

        internal static bool IsChanged(WorkspaceInfo wkInfo, ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return false;

            // Checked-out items, directories and items missing from disk are never reported as
            // changed here; only a controlled file present on disk is checked against its local
            // info.
            if (IsCheckedout(node.ControlledNode) ||
                IsDirectory(node.ControlledNode) ||
                !IsOnDisk(node))
                return false;

            if (node.ControlledNode.RevInfo == null)
                return false;

            // The checker receives the path resolved through symlinks.
            string fullPath = GetFullPathAndResolveSymlinks(wkInfo, node);

            return ChangedFileChecker.IsChanged(
                node.ControlledNode.LocalInfo, fullPath, false);
        }

        internal static bool IsIgnored(WorkspaceInfo wkInfo, ExpandedTreeNode node)
        {
            // Only private items can be ignored, so controlled ones return false; the filter comes
            // from the shared FilterManager.
            if (node.ControlledNode != null)
                return false;

            IgnoredFilesFilter ignoredFilter = FilterManager.Get().GetIgnoredFilter();
            string fullPath = GetFullPathAndResolveSymlinks(wkInfo, node);

            return ignoredFilter.IsIgnored(fullPath);
        }

        internal static bool IsCloaked(WorkspaceInfo wkInfo, ExpandedTreeNode node)
        {
            // Cloaked and hidden-changed checks apply only to controlled items, the reverse of
            // IsIgnored.
            if (node.ControlledNode == null)
                return false;

            CloakedFilesFilter cloakedFilter = FilterManager.Get().GetCloakedFilter();
            string fullPath = GetFullPathAndResolveSymlinks(wkInfo, node);

            return cloakedFilter.IsCloaked(fullPath);
        }

        internal static bool IsHiddenChanged(WorkspaceInfo wkInfo, ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return false;

            HiddenChangesFilesFilter hiddenChangesFilter =
                FilterManager.Get().GetHiddenChangesFilter();

            string fullPath = GetFullPathAndResolveSymlinks(wkInfo, node);

            return hiddenChangesFilter.IsHiddenChanged(fullPath);
        }

        public static string GetName(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return node.PrivateNode.Name;
            return node.ControlledNode.Name;
        }

        public static string GetStatus(WorkspaceInfo wkInfo, ExpandedTreeNode node,
            LockStatusCache lockStatusCache)
        {
            if (node.ControlledNode == null)
            {
                return GetPrivateStatus(wkInfo, node);
            }

            return GetControlledStatus(wkInfo, node, lockStatusCache);
        }

        public static bool IsInWorkspace(ExpandedTreeNode node)
        {
            string fullPath = node.GetFullPath();

            // True when the full path lies strictly inside the client path, or when the node is
            // not below a symlink; only a node below a symlink whose path falls outside the
            // workspace returns false.
            return Codice.Client.Common.Platform.PathIsContainedOnExcludingItself(
                       fullPath, node.WkInfo.ClientPath) ||
                !(FindSymlinkChildDepth(node, 0) > 0);
        }

        public static bool IsNodeInsideSymlink(ExpandedTreeNode node)
        {
            return FindSymlinkChildDepth(node, 0) > 0;
        }

        const string STATUS_SEPARATOR = " | ";

        static string GetFullPathAndResolveSymlinks(WorkspaceInfo wkInfo, ExpandedTreeNode node)
        {
            // Unlike GetFullPath, this takes the workspace from the argument and does not
            // special-case the root's empty relative path.
            string fullPath =
                Codice.Client.Common.WorkspacePath.ConcatWorkspacePath(
                    wkInfo.ClientPath, node.RelativePath);

            if (IsSymlink(node) || IsNodeInsideSymlink(node))
                fullPath = Codice.Client.Common.Platform.GetSymLinkPath(fullPath);

            return fullPath;
        }

        /// <summary>
        /// Walks up to the root, which yields -1; on the way back the count starts at 0 at the
        /// first symlink below the root and grows by one per level. For root, link (a symlink), a,
        /// b: link gets 0, a gets 1 and b gets 2, so IsNodeInsideSymlink is true for a and b but
        /// false for link itself.
        /// </summary>
        static int FindSymlinkChildDepth(ExpandedTreeNode node, int depth)
        {
            if (IsRootNode(node))
                return -1;

            int value = FindSymlinkChildDepth(
                node.mParent, depth + 1);

            if (value >= 0 || IsSymlink(node))
                return value + 1;

            return value;
        }

        /// <summary>
        /// Controlled constructor: the disk entry starts as Missing and is attached later by
        /// AddFSNodes or CreateRootNode.
        /// </summary>
        ExpandedTreeNode(
            string relativePath, WorkspaceTreeNode node,
            ExpandedTreeNode parent, WorkspaceInfo wkInfo)
        {
            RelativePath = relativePath;
            WkInfo = wkInfo;
            ControlledNode = node;
            PrivateNode = FsNode.Missing;
            mParent = parent;
        }

        /// <summary>
        /// Private constructor: ControlledNode stays null, which every helper uses to tell private
        /// items apart.
        /// </summary>
        ExpandedTreeNode(
            string relativePath, FsNode node, ExpandedTreeNode parent,
            WorkspaceInfo wkInfo)
        {
            RelativePath = relativePath;
            PrivateNode = node;
            mParent = parent;
            WkInfo = wkInfo;
        }

        string GetFullPath()
        {
            // The root's empty relative path maps to the client path itself.
            if (string.IsNullOrEmpty(RelativePath))
                return WkInfo.ClientPath;

            return Codice.Client.Common.WorkspacePath.ConcatWorkspacePath(
                WkInfo.ClientPath, RelativePath);
        }

        /// <summary>
        /// Directories and zero sizes show as blank; other sizes are formatted by
        /// BaseServices.GetFileSizeStr.
        /// </summary>
        static string GetSizeString(ExpandedTreeNode node)
        {
            if (IsDirectory(node))
                return string.Empty;

            long size = GetSize(node);
            if (size == 0)
                return string.Empty;

            return BaseServices.GetFileSizeStr(size);
        }


        static IconType GetDirectoryIconType(WorkspaceInfo wkInfo, ExpandedTreeNode node)
        {
            // Ignored is tested first, but IsIgnored is false for controlled items, so this test
            // decides only private directories.
            if (IsIgnored(wkInfo, node))
                return IconType.IgnoredDirectory;

            if (node.ControlledNode == null)
                return IconType.Directory;

            // IsDeleted can clear the node's disk entry when the item is gone, which changes later
            // IsOnDisk answers.
            if (IsDeleted(wkInfo, node))
                return IconType.DeletedDirectory;

            if (IsCheckedout(node.ControlledNode))
                return IconType.CheckedOutDirectory;

            return IconType.ControlledDirectory;
        }

        static IconType GetFileIconType(WorkspaceInfo wkInfo, ExpandedTreeNode node)
        {
            if (IsIgnored(wkInfo, node))
                return IconType.IgnoredFile;

            if (node.ControlledNode == null)
                return IconType.File;

            if (IsDeleted(wkInfo, node))
                return IconType.DeletedFile;

            if (IsCheckedout(node.ControlledNode))
                return IconType.CheckedOutFile;

            // Only controlled files that are present and not checked out reach this test, which
            // runs last.
            if (IsChanged(wkInfo, node))
                return IconType.ChangedFile;

            return IconType.ControlledFile;
        }

        static IconType GetSymlinkIconType(WorkspaceInfo wkInfo, ExpandedTreeNode node)
        {
            // The target path is checked again: a symlink whose target is an existing directory
            // gets a directory icon, and anything else gets a file icon.
            string fullPath = GetFullPathAndResolveSymlinks(wkInfo, node);

            if (System.IO.Directory.Exists(fullPath))
                return GetDirectoryIconType(wkInfo, node);

            return GetFileIconType(wkInfo, node);
        }

        static string GetPrivateStatus(
            WorkspaceInfo wkInfo, ExpandedTreeNode node)
        {
            string status = PlasticLocalization.GetString(
                PlasticLocalization.Name.Private);

            if (!IsIgnored(wkInfo, node))
                return status;

            return string.Format("{0} {1} {2}",
                status, STATUS_SEPARATOR,
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.Ignored));
        }

        static string GetControlledStatus(
            WorkspaceInfo wkInfo, ExpandedTreeNode node,
            LockStatusCache lockStatusCache)
        {
            // The base text is the checkout/lock and deleted/changed description, or the plain
            // controlled text when both are absent; the cloaked, unresolved xlink and
            // hidden-changed markers are then appended in that order.
            string status = GetControlledStatusDescription(wkInfo, node, lockStatusCache)
                            ?? PlasticLocalization.GetString(PlasticLocalization.Name.Controlled);

            if (IsCloaked(wkInfo, node))
            {
                status = string.Format(
                    "{0} {1} {2}",
                    status, STATUS_SEPARATOR,
                    PlasticLocalization.GetString(PlasticLocalization.Name.Cloaked));
            }

            if (IsUnsolvedXLink(node))
            {
                status = string.Format(
                    "{0} {1} {2}",
                    status, STATUS_SEPARATOR,
                    PlasticLocalization.GetString(PlasticLocalization.Name.UnresolvedXlink));
            }

            if (!IsHiddenChanged(wkInfo, node))
                return status;

            return string.Format("{0} {1} {2}",
                status, STATUS_SEPARATOR,
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.HiddenChanged));
        }

        static bool IsUnsolvedXLink(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return false;

            if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(node.ControlledNode))
                return false;

            return Codice.Client.Commands.Xlinks.ClientXlink.IsUnresolvedClientXlink(
                XlinkWorkspaceTreeNode.GetXlink(node.ControlledNode));
        }

        /// <summary>
        /// A file on disk reports its disk size even when controlled; the revision size is used
        /// only when the file is absent, and directories report 0.
        /// </summary>
        static long GetSize(ExpandedTreeNode node)
        {
            if (IsDirectory(node))
                return 0;

            if (IsOnDisk(node))
                return node.PrivateNode.Size;

            if (node.ControlledNode != null)
                return node.ControlledNode.RevInfo.Size;

            return 0;
        }

        static bool TryGetLockStatusIcon(
            LockStatusCache lockStatusCache, ExpandedTreeNode node, out IconType iconType)
        {
            // The out value must be set on every path; callers ignore it when false is returned.
            iconType = IconType.ChangedFile;

            if (node.ControlledNode == null)
                return false;

            LockStatus lockStatus = lockStatusCache.GetLockStatus(node.ControlledNode);
            if (lockStatus == null)
                return false;

            // Locked wins over retained when both flags are set.
            if (lockStatus.IsLocked)
            {
                iconType = IconType.Locked;
                return true;
            }

            if (lockStatus.IsRetained)
            {
                iconType = IconType.Retained;
                return true;
            }

            return false;
        }

        static string GetControlledStatusDescription(
            WorkspaceInfo wkInfo, ExpandedTreeNode node, LockStatusCache lockStatusCache)
        {
            string checkout = GetCheckedOutOrLockStatus(node.ControlledNode, lockStatusCache);
            string deletedStatus = GetDeletedOrChangedStatus(wkInfo, node);

            // With both parts present, for example checkout text C and deleted text D, the result
            // is "C  |  D"; with neither, null tells the caller to use the controlled text.
            if (checkout != null && deletedStatus != null)
            {
                return string.Format(
                    "{0} {1} {2}", checkout, STATUS_SEPARATOR, deletedStatus);
            }

            if (checkout != null)
                return checkout;

            if (deletedStatus != null)
                return deletedStatus;

            return null;
        }

        static string GetDeletedOrChangedStatus(
            WorkspaceInfo wkInfo, ExpandedTreeNode node)
        {
            // Order matters: deleted first, then changed on disk, then, for directories only,
            // whether the API reports changes beneath the path.
            if (IsDeleted(wkInfo, node))
                return PlasticLocalization.GetString(PlasticLocalization.Name.Deleted);

            if (IsChanged(wkInfo, node))
                return PlasticLocalization.GetString(PlasticLocalization.Name.ChangedOnDisk);

            if (IsDirectory(node) &&
                Plastic.API.IsOnChangedTree(
                    wkInfo, GetFullPathAndResolveSymlinks(wkInfo, node)))
            {
                return PlasticLocalization.GetString(PlasticLocalization.Name.ContainsChanges);
            }

            return null;
        }

        static string GetCheckedOutOrLockStatus(
            WorkspaceTreeNode node, LockStatusCache lockStatusCache)
        {
            // A checkout takes precedence over any lock; otherwise the lock text is localized with
            // the lock owner's name as its argument.
            if (IsCheckedout(node))
                return PlasticLocalization.GetString(PlasticLocalization.Name.CheckedOut);

            LockStatus lockStatus = lockStatusCache.GetLockStatus(node);
            if (lockStatus == null)
                return null;

            PlasticLocalization.Name locked = PlasticLocalization.Name.Locked;
            PlasticLocalization.Name retained = PlasticLocalization.Name.Retained;

            return PlasticLocalization.GetString(
                lockStatus.IsLocked ? locked : retained,
                lockStatus.LockOwnerName);
        }

        static bool IsCheckedout(WorkspaceTreeNode node)
        {
            return node.RevInfo.CheckedOut;
        }

        static bool IsDeleted(WorkspaceInfo wkInfo, ExpandedTreeNode node)
        {
            // A node without a disk entry counts as deleted without touching the disk.
            if (!IsOnDisk(node))
                return true;

            if (!IsLocallyDeleted(wkInfo, node))
                return false;

            // Stores the result on the node: once the item is found gone, IsOnDisk returns false
            // and later calls skip the disk check.
            node.PrivateNode = FsNode.Missing;
            return true;
        }

        static bool IsLocallyDeleted(WorkspaceInfo wkInfo, ExpandedTreeNode node)
        {
            string fullPath = GetFullPathAndResolveSymlinks(wkInfo, node);

            // Picks the existence check by kind: a directory check, a symlink check through
            // BaseServices.Symlink.IsSymlinkOnDisk, or a plain file check.
            if (IsDirectory(node))
                return !System.IO.Directory.Exists(fullPath);

            if (IsSymlink(node))
                return !BaseServices.Symlink.IsSymlinkOnDisk(fullPath);

            return !System.IO.File.Exists(fullPath);
        }

        /// <summary>
        /// Overload for tree nodes: only the revision type counts, so symlinks are not directories
        /// here.
        /// </summary>
        static bool IsDirectory(WorkspaceTreeNode node)
        {
            return node.RevInfo.Type == EnumRevisionType.enDirectory;
        }

        static string GetNodeType(ExpandedTreeNode node)
        {
            // Private items have no type text; xlinks take their type string from the API, and
            // other items get the localized name of their revision type.
            if (node.ControlledNode == null)
                return string.Empty;

            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node.ControlledNode))
                return GetXLinkTypeString(node.ControlledNode);

            return PlasticLocalization.GetString(
                GetTypeString(node.ControlledNode.RevInfo.Type));
        }

        static string GetXLinkTypeString(WorkspaceTreeNode node)
        {
            return Plastic.API.GetXlinkTypeString(
                XlinkWorkspaceTreeNode.GetXlink(node));
        }

        static PlasticLocalization.Name GetTypeString(EnumRevisionType type)
        {
            switch (type)
            {
                case EnumRevisionType.enBinaryFile:
                    return PlasticLocalization.Name.BinaryFile;
                case EnumRevisionType.enDirectory:
                    return PlasticLocalization.Name.Directory;
                case EnumRevisionType.enSymLink:
                    return PlasticLocalization.Name.LinkFile;
                case EnumRevisionType.enTextFile:
                    return PlasticLocalization.Name.TextFile;
            }

            // Any other revision type falls back to the Unknown text.
            return PlasticLocalization.Name.Unknown;
        }

        static string GetChangeset(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return string.Empty;

            return node.ControlledNode.RevInfo.ChangesetToString();
        }

        static string GetOwner(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return string.Empty;

            // The revision owner is resolved to a user name through the repository's server.
            return Plastic.API.GetUserName(
                node.ControlledNode.RepSpec.Server,
                node.ControlledNode.RevInfo.Owner);
        }

        static DateTime GetTimeStampUtc(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return node.PrivateNode.LastModifiedUtc;

            return node.ControlledNode.RevInfo.UtcTimeStamp;
        }

        static string GetRepository(ExpandedTreeNode node)
        {
            if (node.ControlledNode == null)
                return string.Empty;

            return node.ControlledNode.RepSpec.ToString();
        }

        static string GetChangesetColumnText(ExpandedTreeNode node)
        {
            string changeset = GetChangeset(node);
            // A changeset text of "CO" is shown as an empty cell; other values pass through
            // unchanged.
            return changeset == "CO" ? string.Empty : changeset;
        }

        static string GetTimeStampString(ExpandedTreeNode node)
        {
            DateTime dateTimeUTC = GetTimeStampUtc(node);

            // DateTime.MinValue means no timestamp, so the cell stays blank.
            if (dateTimeUTC.Equals(DateTime.MinValue))
                return string.Empty;

            // Builds a composite format from the configured date format; a setting of yyyy-MM-dd
            // gives "{0:yyyy-MM-dd}", because the doubled braces produce literal braces.
            string dateFormat = string.Format(
                "{{0:{0}}}",
                ClientConfig.Get().GetClientConfigData().FindOutputDateFormat);

            // Timestamps are kept in UTC and converted to local time only for display.
            return string.Format(dateFormat, dateTimeUTC.ToLocalTime());
        }

        string GetRelativePath (string name, char directorySeparator)
        {
            string myRelativePath = RelativePath;
            // Children of the root take just their name as their relative path; deeper children
            // join the parent path and the name with the given separator.
            if (string.IsNullOrEmpty(myRelativePath))
                return name;

            return Codice.Client.Common.WorkspacePath.ConcatWorkspacePath(RelativePath, name,directorySeparator);
        }
    }
}
