/*
 * Builds the tree of changes a check-in walks, extending ChangedNode with a parent link, a
 * transformed mount id, and the revision and file-system protection a node replaced. Children
 * enter through AddChild or AddChildWithoutChecks. Every add and remove sets or clears the child's
 * parent link together with the child list, and those links let GetCmPath and GetClientPath
 * rebuild full paths by walking up to the root. The parent, mount id and replaced fields are
 * NonSerialized.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;

using TreeNode = Codice.CM.Common.Tree.TreeNode;
using ChangedNode = Codice.CM.Common.Tree.ChangedNode;
using TreeNodeStatus = Codice.CM.Common.Tree.TreeNodeStatus;

namespace Codice.Client.Commands.Tree
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Name}: {mStatus}")]
    public class TreeChangedNode : ChangedNode
    {
        /// <summary>
        /// Sentinel meaning no replaced file-system protection is recorded;
        /// CleanReplacedFsProtection restores it and IsReplacedFsProtection tests against it.
        /// </summary>
        public const int NULL_ITEM_FS_PROTECTION = -2;

        //NonSerialized to not enter into the workitem context
        [NonSerialized] protected TreeChangedNode mParent;

        /// <summary>
        /// Non-null makes IsTransformed true; set by the constructors taking a mount id or by
        /// SetAsTransformed.
        /// </summary>
        [NonSerialized] private MountPointId mTransformedMountId;

        /// <summary>
        /// Shared slot: non-null means Replaced for an ordinary node but IsCheckedInXlink for an
        /// xlinked one, the two properties splitting on Xlinked.
        /// </summary>
        [NonSerialized] private RevisionInfo mReplacedRevInfo = null;
        [NonSerialized] private int mReplacedItemFsProtection = NULL_ITEM_FS_PROTECTION;


        public TreeChangedNode(string name, RevisionInfo revInfo, TreeNodeStatus status)
            :base(name, revInfo, status)
        {
        }

        public TreeChangedNode(
            string name, RevisionInfo revInfo, TreeNodeStatus status,
            MountPointId transformedMountId)
            : base(name, revInfo, status)
        {
            mTransformedMountId = transformedMountId;
        }

        public TreeChangedNode(ClientXlink xlink)
            :base(xlink)
        {
        }

        public TreeChangedNode(ClientXlink xlink, MountPointId transformedMountId)
            : base(xlink)
        {
            mTransformedMountId = transformedMountId;
        }

        public ClientXlink ClientXLink
        {
            get { return Xlink as ClientXlink; }
        }

        public MountPointId TransformedMountId
        {
            get
            {
                return mTransformedMountId;
            }
        }

        public bool IsTransformed
        {
            get
            {
                return mTransformedMountId!=null;
            }
        }

        public void SetAsReplaced(RevisionInfo prevRevInfo)
        {
            mReplacedRevInfo = prevRevInfo;
        }

        public void SetAsReplacedFsProtection(int prevItemFsProtection)
        {
            mReplacedItemFsProtection = prevItemFsProtection;
        }

        public void CleanReplacedFsProtection()
        {
            mReplacedItemFsProtection = NULL_ITEM_FS_PROTECTION;
        }

        public void SetAsTransformed(MountPointId transformedMountId)
        {
            mTransformedMountId = transformedMountId;
        }

        /// <summary>
        /// Stores the node's own revision in the replaced slot, which makes IsCheckedInXlink true
        /// for an xlinked node and leaves Replaced false.
        /// </summary>
        public void SetAsCheckedInXlink()
        {
            mReplacedRevInfo = RevInfo;
        }

        public TreeChangedNode Parent
        {
            get
            {
                return mParent;
            }
        }

        /// <summary>
        /// Runs the base-class CheckChildren before the node is appended, so the check sees only
        /// the existing children; the list is created on first use.
        /// </summary>
        public void AddChild(TreeChangedNode node)
        {
            if (node.NeedsCheckAdd())
                CheckChildren(node);

            if (mChildren == null)
                mChildren = new List<TreeNode>();

            mChildren.Add(node);
            node.mParent = this;
        }

        public void AddChildWithoutChecks(TreeChangedNode node)
        {
            if (mChildren == null)
                mChildren = new List<TreeNode>();

            mChildren.Add(node);
            node.mParent = this;
        }

        /// <summary>
        /// List.Remove matches by TreeNode equality and removes the first equal child; the
        /// argument's parent link is cleared whether or not a child was removed.
        /// </summary>
        public void RemoveChild(TreeChangedNode child)
        {
            if (!HasChildren)
                return;

            mChildren.Remove(child);
            child.mParent = null;
        }

        /// <summary>
        /// Matches by identity instead, so only this exact instance is removed, and its parent link
        /// is cleared only when it was found.
        /// </summary>
        public void RemoveChildByReference(TreeChangedNode child)
        {
            if (!HasChildren)
                return;

            for (int i = 0; i < mChildren.Count; i++)
            {
                if (!ReferenceEquals(mChildren[i], child))
                    continue;

                mChildren.RemoveAt(i);
                child.mParent = null;
                return;
            }
        }

        /// <summary>
        /// Detaches every child before dropping the list, so the removed nodes no longer point back
        /// here.
        /// </summary>
        public override void ClearChildren()
        {
            if (mChildren == null)
                return;

            foreach(TreeChangedNode child in mChildren)
            {
                child.mParent = null;
            }

            mChildren = null;
        }

        public RevisionInfo ReplacedRevInfo
        {
            get { return mReplacedRevInfo; }
        }

        public int ReplacedFsProtection
        {
            get { return mReplacedItemFsProtection; }
        }

        public bool Replaced
        {
            get
            {
                return mReplacedRevInfo != null && !Xlinked;
            }
        }

        public bool IsReplacedFsProtection
        {
            get { return mReplacedItemFsProtection != NULL_ITEM_FS_PROTECTION; }
        }

        public bool IsCheckedInXlink
        {
            get { return mReplacedRevInfo != null && Xlinked; }
        }

        public bool ReplaceCopied
        {
            get { return Status == TreeNodeStatus.Copied && Replaced; }
        }

        public bool SimpleCopied
        {
            get { return Status == TreeNodeStatus.Copied && !Replaced; }
        }

        /// <summary>
        /// Prefixes each ancestor name with a '/' separator whatever the platform. With an empty
        /// root name, root &gt; 'src' &gt; 'a.cs' gives '/src/a.cs', and a lone node with an empty
        /// name gives '/'.
        /// </summary>
        public string GetCmPath()
        {
            TreeChangedNode current = this;
            CmAssert.AssertIsNotNull(current);
            string ret = current.Name;

            for (TreeChangedNode parent = current.Parent;
                 parent != null;
                 parent = parent.Parent)
            {
                ret = CombineCmPath(parent.Name, ret);
            }

            if (ret == string.Empty)
                ret = "/";

            return ret;
        }

        /// <summary>
        /// Joins ancestor names with the platform separator, skipping empty ones such as an empty
        /// root name, then roots the result at wkPath; e.g. 'src' &gt; 'a.cs' under C:\wk gives
        /// C:\wk\src\a.cs.
        /// </summary>
        public string GetClientPath(string wkPath)
        {
            TreeChangedNode current = this;
            CmAssert.AssertIsNotNull(current);
            string ret = current.Name;

            for (TreeChangedNode parent = current.Parent;
                 parent != null;
                 parent = parent.Parent)
            {
                if (parent.Name.Length == 0)
                    continue;

                ret = CombineClientPath(parent.Name, ret);
            }

            ret = Path.Combine(wkPath, ret);

            return ret;
        }

        /// <summary>
        /// Returns null for a childless node or for a child of another TreeNode type, but an index
        /// out of range still throws.
        /// </summary>
        public TreeChangedNode GetChildAt(int index)
        {
            if (!HasChildren)
                return null;

            return mChildren[index] as TreeChangedNode;
        }

        /// <summary>
        /// Empties the list in place but, unlike ClearChildren, leaves the removed children's
        /// parent links set.
        /// </summary>
        protected void CleanChildren()
        {
            if (!HasChildren)
                return;

            mChildren.Clear();
        }

        static string CombineCmPath(string path1, string path2)
        {
            return string.Concat(
                path1, '/', path2);
        }

        /// <summary>
        /// Copies the children into a new list sized by ChildrenCount, so later changes to the
        /// node's children do not disturb a walk over the copy.
        /// </summary>
        public static List<TreeNode> GetChildrenToContinueWalking(TreeNode node)
        {
            List<TreeNode> children = new List<TreeNode>(node.ChildrenCount);
            foreach (TreeNode child in node.Children)
                children.Add(child);
            return children;
        }


        static string CombineClientPath(string path1, string path2)
        {
            return string.Concat(
                path1, Path.DirectorySeparatorChar, path2);
        }
    }
}
