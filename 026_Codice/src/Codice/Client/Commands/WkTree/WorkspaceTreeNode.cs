/*
 * Holds one node of the workspace tree in memory: name, repository spec, revision, local file
 * info, file-system protection and file index, with parent and child links and a ChangeType flag
 * set. Changes go through nested static classes. Update and Dir change a node, flag it with the
 * matching ChangeType and mark each ancestor with IncludeChanges. Raw changes fields or children
 * without flags, some without fixing parent links, and Testing sets fields directly. The child
 * list stays null until InitChildren or InitChildrenWithKnownSize runs, and every Dir and Raw
 * method that touches children needs it set.
 */
using System;

using Codice.CM.Common;
using System.Collections.Generic;

namespace Codice.Client.Commands.WkTree
{
    public class WorkspaceTreeNode
    {
        public int FileIndex { get { return mFileIndex; } }

        public bool HasChildren
        {
            get { return mChildren != null && mChildren.Count > 0; }
        }

        public int ChildrenCount
        {
            get { return mChildren != null ? mChildren.Count : 0; }
        }

        /// <summary>
        /// Default file index for a node that has none, also used by Raw.BuildEmpty.
        /// </summary>
        public static int NO_FILE_INDEX = -1;

        public string Name { get { return mName; } }

        public RepositorySpec RepSpec { get { return mRepSpec; } }
        public RevisionInfo RevInfo { get { return mRevInfo; } }
        public FileLocalInfo LocalInfo { get { return mLocalInfo; } }
        public ChangeType Change { get { return mChange; } }

        public int ItemFsProtection { get { return mItemFsProtection; } }
        public WorkspaceTreeNode Parent { get { return mParent; } }

        /// <summary>
        /// Exposes the live list, or null before it is created, so the tree must not be changed
        /// while a caller iterates it.
        /// </summary>
        public IEnumerable<WorkspaceTreeNode> Children { get { return mChildren; } }

        public bool bVisited = false;
        public bool bMarkedAsRemoved = false;

        public WorkspaceTreeNode(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            FileLocalInfo localInfo,
            string name,
            int itemFsProtection,
            int fileIndex)
        {
            mRepSpec = repSpec;
            mRevInfo = revInfo;
            mLocalInfo = localInfo;
            mItemFsProtection = itemFsProtection;
            mName = name;
            mFileIndex = fileIndex;
        }

        /// <summary>
        /// Replaces any existing list, so calling it on a node that has children drops them without
        /// clearing their parent links.
        /// </summary>
        public void InitChildren()
        {
            mChildren = new List<WorkspaceTreeNode>();
        }

        public void InitChildrenWithKnownSize(int size)
        {
            mChildren = new List<WorkspaceTreeNode>(size);
        }

        /// <summary>
        /// Disposes children first, then clears and drops the list and the revision info; a node
        /// whose list is null returns at once and keeps its RevInfo.
        /// </summary>
        public void Dispose()
        {
            if (Children == null)
                return;

            foreach(WorkspaceTreeNode child in Children)
            {
                child.Dispose();
            }

            mChildren.Clear();
            mChildren = null;

            mRevInfo = null;
        }

        /// <summary>
        /// Flags combine with |, so one node can carry several changes; IncludeChanges is set on
        /// the ancestors of a changed node, not on the node itself.
        /// </summary>
        [Flags]
        public enum ChangeType : byte
        {
            None =        0,
            Changed =     (1 << 0),
            IncludeChanges =  (1 << 1),
            ReplaceChild   =  (1 << 2),
            AddChild       =  (1 << 3),
            DeleteChild    =  (1 << 4),
            Renamed =     (1 << 5),
            FileToDirTypeChange = (1 << 6)
        }

        public static class Update
        {
            /// <summary>
            /// Checks for a file-to-directory switch before overwriting the revision, because the
            /// test compares the old revision with the new one.
            /// </summary>
            public static void UpdateRevisionInfo(
                WorkspaceTreeNode node, RevisionInfo revInfo)
            {
                if (IsFileToDirTypeChange(node.RevInfo, revInfo))
                    node.mChange |= ChangeType.FileToDirTypeChange;

                node.mRevInfo = revInfo;
                node.mChange |= ChangeType.Changed;
                MarkParentsAsIncludeChanges(node.Parent);
            }

            public static void UpdateLocalInfo(
                WorkspaceTreeNode node, FileLocalInfo localInfo)
            {
                node.mLocalInfo = localInfo;
                node.mChange |= ChangeType.Changed;
                MarkParentsAsIncludeChanges(node.Parent);
            }

            public static void UpdateItemFsProtection(
                WorkspaceTreeNode node, int fsProt)
            {
                node.mItemFsProtection = fsProt;
                node.mChange |= ChangeType.Changed;
                MarkParentsAsIncludeChanges(node.Parent);
            }

            /// <summary>
            /// An equal name (ordinal ==) returns before any flag is set; a rename sets Renamed,
            /// not Changed.
            /// </summary>
            public static void UpdateName(
                WorkspaceTreeNode node, string name)
            {
                if (node.mName == name) return;

                node.mName = name;
                node.mChange |= ChangeType.Renamed;
                MarkParentsAsIncludeChanges(node.Parent);
            }

            /// <summary>
            /// These overloads fill each field not passed with the node's current value and funnel
            /// into UpdateRepSpecRevisionFsProtAndLocalInfo. Type-change detection, the Changed
            /// flag and ancestor marking therefore all happen in one place.
            /// </summary>
            public static void UpdateRepSpecAndRevisionInfo(
                WorkspaceTreeNode node, RepositorySpec repSpec, RevisionInfo revInfo)
            {
                UpdateRepSpecRevisionFsProtAndLocalInfo(
                    node, repSpec, revInfo, node.mLocalInfo, node.mItemFsProtection);
            }

            public static void UpdateRevisionAndLocalInfo(
                WorkspaceTreeNode node, RevisionInfo revInfo, FileLocalInfo localInfo)
            {
                UpdateRevisionFsProtAndLocalInfo(node, revInfo, localInfo, node.mItemFsProtection);
            }

            public static void UpdateRevisionAndFsProt(
                WorkspaceTreeNode node, RevisionInfo revInfo, int fsProt)
            {
                UpdateRevisionFsProtAndLocalInfo(node, revInfo, node.mLocalInfo, fsProt);
            }

            public static void UpdateRevisionFsProtAndLocalInfo(
                WorkspaceTreeNode node,
                RevisionInfo revInfo,
                FileLocalInfo localInfo,
                int fsProt)
            {
                UpdateRepSpecRevisionFsProtAndLocalInfo(
                    node, node.mRepSpec, revInfo, localInfo, fsProt);
            }

            public static void UpdateRepSpecRevisionFsProtAndLocalInfo(
                WorkspaceTreeNode node, RepositorySpec repSpec,
                RevisionInfo revInfo, FileLocalInfo localInfo, int fsProt)
            {
                if (IsFileToDirTypeChange(node.RevInfo, revInfo))
                    node.mChange |= ChangeType.FileToDirTypeChange;

                node.mRepSpec = repSpec;
                node.mRevInfo = revInfo;
                node.mLocalInfo = localInfo;
                node.mItemFsProtection = fsProt;
                node.mChange |= ChangeType.Changed;
                MarkParentsAsIncludeChanges(node.Parent);
            }

            /// <summary>
            /// Walks up setting IncludeChanges and stops at the first ancestor that already has it,
            /// relying on every ancestor of a flagged node being flagged too; e.g. if the
            /// grandparent is already flagged, only the parent is set.
            /// </summary>
            internal static void MarkParentsAsIncludeChanges(WorkspaceTreeNode parent)
            {
                while (parent != null)
                {
                    if ((parent.mChange & ChangeType.IncludeChanges)
                        == ChangeType.IncludeChanges)
                        return;

                    parent.mChange |= ChangeType.IncludeChanges;
                    parent = parent.mParent;
                }
            }

            /// <summary>
            /// A null existing revision never counts. Otherwise only a move across the directory
            /// boundary counts, file to directory or directory to file, while two non-directory
            /// types do not. newRev is dereferenced, so it must not be null.
            /// </summary>
            static bool IsFileToDirTypeChange(RevisionInfo existingRev, RevisionInfo newRev)
            {
                if (existingRev == null)
                    return false;

                return !(
                    (existingRev.Type == EnumRevisionType.enDirectory)
                    == (newRev.Type == EnumRevisionType.enDirectory));
            }
        }

        /// <summary>
        /// Structural edits that keep parent links right, flag the edited directory itself and mark
        /// its ancestors with IncludeChanges.
        /// </summary>
        public static class Dir
        {
            /// <summary>
            /// Removes oldChild by List equality and appends newChild at the end, so the
            /// replacement does not keep the old child's position.
            /// </summary>
            public static void ReplaceChild(
                WorkspaceTreeNode node, WorkspaceTreeNode oldChild, WorkspaceTreeNode newChild)
            {
                node.mChildren.Remove(oldChild);
                oldChild.mParent = null;
                node.mChildren.Add(newChild);
                newChild.mParent = node;
                node.mChange |= ChangeType.ReplaceChild;
                Update.MarkParentsAsIncludeChanges(node.Parent);
            }

            public static void AddChild(WorkspaceTreeNode node, WorkspaceTreeNode child)
            {
                node.mChildren.Add(child);
                child.mParent = node;
                node.mChange |= ChangeType.AddChild;
                Update.MarkParentsAsIncludeChanges(node.Parent);

            }

            /// <summary>
            /// Delegates the search to Raw, then clears the removed child's parent link; a name
            /// with no match returns without setting any flag.
            /// </summary>
            public static void RemoveChildByName(
                WorkspaceTreeNode node, string name, IEqualityComparer<string> comparer)
            {
                WorkspaceTreeNode child = Raw.RemoveChildByName(node, name, comparer);
                if (child == null)
                    return;

                child.mParent = null;
                node.mChange |= ChangeType.DeleteChild;
                Update.MarkParentsAsIncludeChanges(node.Parent);
            }
        }

        /// <summary>
        /// Edits without change tracking: no method here sets ChangeType flags or marks ancestors.
        /// </summary>
        public static class Raw
        {
            /// <summary>
            /// Every reference is null, protection is -1 and the file index is NO_FILE_INDEX; the
            /// child list is not created.
            /// </summary>
            public static WorkspaceTreeNode BuildEmpty()
            {
                return new WorkspaceTreeNode(
                    null, null, null, null, -1, NO_FILE_INDEX);
            }

            public static void SetFileIndex(
                WorkspaceTreeNode node, int fileIndex)
            {
                node.mFileIndex = fileIndex;
            }

            public static void SetRepSpecRevisionFsProtAndLocalInfo(
                WorkspaceTreeNode node, RepositorySpec repSpec,
                RevisionInfo revInfo, FileLocalInfo localInfo, int fsProt)
            {
                node.mRepSpec = repSpec;
                node.mRevInfo = revInfo;
                node.mLocalInfo = localInfo;
                node.mItemFsProtection = fsProt;
            }

            public static void SetName(
                WorkspaceTreeNode node, string name)
            {
                node.mName = name;
            }

            public static void SetLocalInfo(
                WorkspaceTreeNode node, FileLocalInfo localInfo)
            {
                node.mLocalInfo = localInfo;
            }

            /// <summary>
            /// Swaps by identity in place, keeping the child's position, but leaves both parent
            /// links untouched.
            /// </summary>
            public static void ReplaceChildByReference(
                WorkspaceTreeNode parent, WorkspaceTreeNode oldChild, WorkspaceTreeNode newChild)
            {
                for (int i = 0; i < parent.mChildren.Count; i++)
                {
                    if (!ReferenceEquals(oldChild, parent.mChildren[i]))
                        continue;

                    parent.mChildren[i] = newChild;
                    return;
                }
            }

            public static void AddChild(WorkspaceTreeNode node, WorkspaceTreeNode child)
            {
                node.mChildren.Add(child);
                child.mParent = node;
            }

            /// <summary>
            /// Leaves child.Parent as it was, so a child can be listed here while still pointing to
            /// another parent.
            /// </summary>
            public static void AddWithoutParentUpdate(WorkspaceTreeNode parent,
                WorkspaceTreeNode child)
            {
                parent.mChildren.Add(child);
            }

            public static void RemoveWithoutParentUpdate(WorkspaceTreeNode parent,
                WorkspaceTreeNode child)
            {
                parent.mChildren.Remove(child);
            }

            public static void CleanParent(WorkspaceTreeNode node)
            {
                node.mParent = null;
            }

            /// <summary>
            /// Resets only this node; its ancestors keep IncludeChanges.
            /// </summary>
            public static void CleanChange(WorkspaceTreeNode node)
            {
                node.mChange = WorkspaceTreeNode.ChangeType.None;
            }

            /// <summary>
            /// Scans from the last child back, so with duplicate names under the comparer only the
            /// last match is removed. It returns that child, with its parent link still set, or
            /// null.
            /// </summary>
            public static WorkspaceTreeNode RemoveChildByName(
                WorkspaceTreeNode node, string name, IEqualityComparer<string> comparer)
            {
                for (int i = node.mChildren.Count - 1; i >= 0; i--)
                {
                    WorkspaceTreeNode child = node.mChildren[i];
                    if (!comparer.Equals(child.Name, name))
                        continue;

                    node.mChildren.RemoveAt(i);
                    return child;
                }

                return null;
            }
        }

        /// <summary>
        /// Sets and reads fields directly for tests, without flags; GetChildren returns the
        /// internal list itself.
        /// </summary>
        public static class Testing
        {
            public static WorkspaceTreeNode GetChildAt(WorkspaceTreeNode node, int index)
            {
                return node.mChildren[index];
            }

            public static void SetChildren(
                WorkspaceTreeNode node, List<WorkspaceTreeNode> children)
            {
                node.mChildren = children;
            }

            public static void SetRepSpec(WorkspaceTreeNode node, RepositorySpec repSpec)
            {
                node.mRepSpec = repSpec;
            }

            public static void SetRevision(WorkspaceTreeNode node, RevisionInfo rev)
            {
                node.mRevInfo = rev;
            }

            public static void SetName(WorkspaceTreeNode node, string name)
            {
                node.mName = name;
            }

            public static void SetFsProt(WorkspaceTreeNode node, int fsProt)
            {
                node.mItemFsProtection = fsProt;
            }

            public static void CleanChildren(WorkspaceTreeNode node)
            {
                node.mChildren = null;
            }

            public static List<WorkspaceTreeNode> GetChildren(WorkspaceTreeNode node)
            {
                return node.mChildren;
            }
        }

        string mName;
        RepositorySpec mRepSpec;
        RevisionInfo mRevInfo;
        FileLocalInfo mLocalInfo;
        WorkspaceTreeNode mParent;
        List<WorkspaceTreeNode> mChildren;

        /// <summary>
        /// Protected so derived node types can set flags from their own Update helpers, as the
        /// transformed and xlink nodes do.
        /// </summary>
        protected ChangeType mChange;

        int mItemFsProtection = -1;
        int mFileIndex = NO_FILE_INDEX;
    }
}
