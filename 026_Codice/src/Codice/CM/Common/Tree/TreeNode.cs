/*
 * Holds one node of a repository directory tree: a name, a RevisionInfo, an item file-system
 * protection value and a child list that is only created on the first add. Children are added with
 * a duplicate-name check that the added node's NeedsCheckAdd switches on, where names are compared
 * through FSComparer. They are found by linear scans by name or by item id. The protected static
 * helpers let subclasses assign, share or replace another node's child list directly; when the
 * list is shared, two nodes hold the same List object, so a change through one is seen through the
 * other. Equality and hashing use name, protection and revision id, never children.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common.Merge;

namespace Codice.CM.Common.Tree
{
    /// <summary>
    /// Store the directory tree from the repository
    /// </summary>
    [Serializable]
    public class TreeNode
    {
        /// <summary>
        /// Stays -1 when the two-argument constructor is used; Equals compares it.
        /// </summary>
        public int ItemFSProtection = -1;

        public TreeNode(string name, RevisionInfo revInfo)
        {
            mName = name;
            mRevInfo = revInfo;
        }

        public TreeNode(
            string name,
            RevisionInfo revInfo,
            int itemfsprot) : this(name, revInfo)
        {
            ItemFSProtection = itemfsprot;
        }

        public RevisionInfo RevInfo
        {
            get { return mRevInfo; }
            set { mRevInfo = value; }
        }

        public virtual string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// Returns a boxed -1 when there is no revision info, otherwise the revision's item id as
        /// an object, so callers compare it with Equals rather than ==.
        /// </summary>
        public virtual object ItemId
        {
            get
            {
                if (mRevInfo == null)
                    return -1;

                return mRevInfo.ItemId;
            }
        }

        public void UpdateRevisionInfo(RevisionInfo revInfo)
        {
            mRevInfo = revInfo;
        }

        /// <summary>
        /// False both when the list was never created and when it is empty, so callers check this
        /// before walking Children, which can be null.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                if (mChildren == null)
                    return false;

                if (mChildren.Count == 0)
                    return false;

                return true;
            }
        }

        public int ChildrenCount
        {
            get
            {
                return mChildren == null ? 0 : mChildren.Count;
            }
        }

        /// <summary>
        /// Returns the live list itself, or null when no child was ever added or after
        /// ClearChildren.
        /// </summary>
        public IEnumerable Children
        {
            get
            {
                return mChildren;
            }
        }

        /// <summary>
        /// Throws CmException with TREE_CANT_ADD_DUPLICATED_NAME when the added node asks for the
        /// check and a sibling already has a name FSComparer treats as the same; the list is
        /// created on the first add.
        /// </summary>
        public void AddChild(TreeNode node)
        {
            if (node.NeedsCheckAdd())
                CheckChildren(node);

            if (mChildren == null)
                mChildren = new List<TreeNode>();

            mChildren.Add(node);
        }

        /// <summary>
        /// Without the check two children can share a name, and GetChildByName then returns
        /// whichever comes first.
        /// </summary>
        public void AddChildWithoutChecks(TreeNode node)
        {
            if (mChildren == null)
                mChildren = new List<TreeNode>();

            mChildren.Add(node);
        }

        public TreeNode GetChild(int index)
        {
            return mChildren[index];
        }

        public TreeNode GetChildByName(string name)
        {
            if (!HasChildren)
                return null;

            foreach (TreeNode node in Children)
            {
                if (node.AreNamedEqual(name))
                    return node;
            }
            return null;
        }

        /// <summary>
        /// Compares each child's boxed ItemId with Equals, so the argument must be of the same
        /// boxed type to match.
        /// </summary>
        public TreeNode GetChildByItemId(object itemId)
        {
            if (!HasChildren)
                return null;

            foreach (TreeNode node in Children)
            {
                if (node.HasSameItemId(itemId))
                    return node;
            }
            return null;
        }

        public void RemoveChildAt(int index)
        {
            mChildren.RemoveAt(index);
        }

        /// <summary>
        /// List.Remove uses Equals, so the first child equal in name, protection and revision id is
        /// removed, which need not be the same instance.
        /// </summary>
        public bool RemoveChild(TreeNode child)
        {
            if (!HasChildren)
                return false;

            return mChildren.Remove(child);
        }

        /// <summary>
        /// Drops the list instead of emptying it, so a list shared with another node through
        /// ProtectedSetChildren stays intact for that node.
        /// </summary>
        public virtual void ClearChildren()
        {
            mChildren = null;
        }

        public List<TreeNode> GetChildrenCopy()
        {
            return new List<TreeNode>(mChildren);
        }

        /// <summary>
        /// Names are compared here by ordinal string equality, unlike child lookups, which go
        /// through FSComparer; two nodes that both lack revision info are equal if name and
        /// protection match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;

            TreeNode tree = obj as TreeNode;

            if (tree == null)
                return false;

            if (Name != tree.Name)
                return false;

            if (ItemFSProtection != tree.ItemFSProtection)
                return false;

            if (RevInfo == null || tree.RevInfo == null)
                return RevInfo == tree.RevInfo;

            return tree.RevInfo.Id == RevInfo.Id;
        }

        /// <summary>
        /// Agrees with Equals: equal nodes share a revision id, or both lack revision info and hash
        /// to -1.
        /// </summary>
        public override int GetHashCode()
        {
            return RevInfo == null ? -1 : (int)RevInfo.Id;
        }

        /// <summary>
        /// When revision ids match but the runtime types differ, the answer comes from the other
        /// node's override; both nodes need revision info.
        /// </summary>
        public virtual bool NodeChanged(TreeNode node)
        {
            if (RevInfo.Id != node.RevInfo.Id)
                return true;

            if (GetType() != node.GetType())
                return node.NodeChanged(this);

            return false;
        }

        public virtual bool IsDirectory()
        {
            return RevInfo != null && RevInfo.Type == EnumRevisionType.enDirectory;
        }

        public virtual bool IsSymlink()
        {
            return RevInfo != null && RevInfo.Type == EnumRevisionType.enSymLink;
        }

        protected virtual bool AreNamedEqual(string name)
        {
            return FSComparer.Get().IsSameName(Name, name);
        }

        protected virtual bool HasSameItemId(object itemId)
        {
            return ItemId.Equals(itemId);
        }

        protected virtual bool NeedsCheckAdd()
        {
            return true;
        }

        protected void CheckChildren(TreeNode node)
        {
            if (mChildren == null)
                return;

            foreach (TreeNode child in mChildren)
            {
                if (child.AreNamedEqual(node.Name))
                {
                    throw new CmException("TREE_CANT_ADD_DUPLICATED_NAME",
                        node.Name, Name);
                }
            }
        }

        /// <summary>
        /// Counts all descendants but not this node: for a root with two children, one of which has
        /// three children, the result is 2 + 3 + 0 = 5.
        /// </summary>
        public int GetChildrenCountRecursive()
        {
            return GetNodeCountRecursive(this);
        }

        protected int GetNodeCountRecursive(TreeNode node)
        {
            int result = node.ChildrenCount;

            if (!node.HasChildren)
                return result;

            foreach (TreeNode child in node.Children)
            {
                result += child.GetChildrenCountRecursive();
            }

            return result;
        }

        /// <summary>
        /// With bCloneList false the instance takes the very same List object, so later adds or
        /// removes through either node affect both; with true it gets a new list holding the same
        /// child references, so only the list membership is independent.
        /// </summary>
        protected static void ProtectedSetChildren(
            TreeNode instance,
            TreeNode node,
            bool bCloneList)
        {
            if (!bCloneList)
            {
                instance.mChildren = node.mChildren;
                return;
            }

            instance.mChildren = node.mChildren == null ?
                null : new List<TreeNode>(node.mChildren);
        }

        protected static void ProtectedSetChildren(
            TreeNode instance,
            List<TreeNode> children)
        {
            instance.mChildren = children;
        }

        /// <summary>
        /// Replaces every child whose item id equals itemId, not just the first, and does nothing
        /// when the instance has no children.
        /// </summary>
        protected static void ProtectedReplaceChildByItemId(
            TreeNode instance,
            TreeNode newNode,
            object itemId)
        {
            if (!instance.HasChildren)
                return;

            for (int i=0; i<instance.mChildren.Count; i++)
            {
                TreeNode child = instance.mChildren[i];

                if (!child.ItemId.Equals(itemId))
                    continue;

                instance.mChildren[i] = newNode;
            }
        }

        /// <summary>
        /// TreeNode does not overload ==, so this matches by reference and an equal but distinct
        /// node is left in place.
        /// </summary>
        protected static void ProtectedReplaceChildByReference(
            TreeNode instance,
            TreeNode newNode,
            TreeNode oldNode)
        {
            if (!instance.HasChildren)
                return;

            for (int i = 0; i < instance.mChildren.Count; i++)
            {
                TreeNode child = instance.mChildren[i];

                if (child != oldNode)
                    continue;

                instance.mChildren[i] = newNode;
            }
        }

        protected static void ProtectedUpdateChild(
            TreeNode instance,
            TreeNode newChild,
            int childIndex)
        {
            instance.mChildren[childIndex] = newChild;
        }

        protected string mName;

        /// <summary>
        /// Private, so subclasses read and write it through RevInfo.
        /// </summary>
        RevisionInfo mRevInfo;

        protected List<TreeNode> mChildren;
    }
}
