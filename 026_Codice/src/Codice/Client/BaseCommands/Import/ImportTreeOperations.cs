/*
 * Supplies the base tree for TreeOperations from an in-memory server TreeNode set through
 * SetServerTree. The changes tree hangs from a root node that is created lazily with the server
 * root's name and revision. SetServerTree must be called before anything that creates that root,
 * because GetCurrentChangesTree and CleanChanges read mTreeRoot. Import edits such as copies,
 * replaces, xlinks and checkin data are written straight into the changes tree, mostly through
 * ProcessTreeForNode. FindInChanged and IsUnderMovedSrcOrDeleted only read it.
 */
using System;

using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.Tree;
using System.Diagnostics;

namespace Codice.Client.BaseCommands.Import
{
    public class ImportTreeOperations : TreeOperations
    {
        public ImportTreeOperations ()
        {
        }

        /// <summary>
        /// Starts over with an empty Normal root that matches the server root, dropping every
        /// recorded change.
        /// </summary>
        public override void CleanChanges()
        {
            mRootChangesNode = null;
            mRootChangesNode = new TreeChangedNode(
                mTreeRoot.Name,
                mTreeRoot.RevInfo,
                TreeNodeStatus.Normal);
        }

        public TreeChangedNode GetInternalChangesTree()
        {
            return GetCurrentChangesTree();
        }

        public TreeNode GetInternalTree()
        {
            return mTreeRoot;
        }

        public void SetServerTree(TreeNode serverTree)
        {
            mTreeRoot = serverTree;
        }

        /// <summary>
        /// Read-only lookup. It returns null as soon as a path component has no changed node and,
        /// unlike ProcessTreeForNode, never builds nodes from the server tree.
        /// </summary>
        internal TreeChangedNode FindInChanged(string cmpath)
        {
            if (cmpath == "/")
                return mRootChangesNode;

            TreeChangedNode changedNode = mRootChangesNode;
            string[] pathSplit = cmpath.Split(new char[] { '/' });

            for (int i = 1; i < pathSplit.Length; ++i)
            {
                changedNode = changedNode.GetChildByName(
                    pathSplit[i]) as TreeChangedNode;

                if (changedNode == null)
                    return null;
            }

            return changedNode;
        }

        /// <summary>
        /// A missing node only produces a warning. CheckinData is created on first use, and then
        /// all three fields are overwritten.
        /// </summary>
        public void SetNewIdSizeAndHash(string cmpath, long newId, long size, string hash)
        {
            TreeChangedNode node = FindInChanged(cmpath);

            if (node == null)
            {
                mLog.WarnFormat("Cannot set the size/hash for the item {0}.", cmpath);
                return;
            }

            if (node.CheckinData == null)
                node.CheckinData = new CheckinItemData();

            node.CheckinData.Hash = hash;
            node.CheckinData.NewId = newId;
            node.CheckinData.Size = size;
        }

        /// <summary>
        /// Returns true when the path or any of its ancestors in the changes tree is Deleted or a
        /// moved source. For example, with /a Deleted, /a/b/c returns true even if b and c were
        /// never recorded. It returns false as soon as a component has no changed node.
        /// </summary>
        internal bool IsUnderMovedSrcOrDeleted(string cmpath)
        {
            if (cmpath == "/")
                return false;

            TreeChangedNode changedNode = mRootChangesNode;
            string[] pathSplit = cmpath.Split(new char[] { '/' });

            for (int i = 1; i < pathSplit.Length; ++i)
            {
                changedNode = GetRawChild(changedNode,
                    pathSplit[i]);

                if (changedNode == null)
                    return false;

                if (changedNode.Deleted)
                {
                    return true;
                }

                if (changedNode.MovedSrc)
                {
                    return true;
                }
            }

            return false;
        }

        internal void Copy(string path, RevisionInfo revInfo)
        {
            // Uses -1 as the protection.
            Copy(path, revInfo, -1);
        }

        /// <summary>
        /// The new Copied node is linked without a duplicate-name check, so the name has to be free
        /// already under the parent.
        /// </summary>
        internal void Copy(string path, RevisionInfo revInfo, int fsProt)
        {
            string parentPath = WorkspacePath.GetParentDirectory(path);

            TreeChangedNode parentNode = ProcessTreeForNode(parentPath);

            string name = WorkspacePath.GetItemName(path);

            TreeChangedNode newNode = new TreeChangedNode(name, revInfo, TreeNodeStatus.Copied);
            newNode.ItemFSProtection = fsProt;

            parentNode.AddChildWithoutChecks(newNode);
        }

        /// <summary>
        /// Unlike TreeOperations.Copy, this does no status check and saves no replaced revision or
        /// protection. The node simply becomes Copied with the new values.
        /// </summary>
        internal void Replace(string path, RevisionInfo revInfo, int fsProt)
        {
            TreeChangedNode node = ProcessTreeForNode(path);
            node.Status = TreeNodeStatus.Copied;
            node.UpdateRevisionInfo(revInfo);
            node.ItemFSProtection = fsProt;
        }

        /// <summary>
        /// The xlink node is added with a null revision, marked checked out, and linked without a
        /// name check.
        /// </summary>
        internal void AddXlink(
            string path, Xlink xlink)
        {
            string parentPath = WorkspacePath.GetParentDirectory(path);

            TreeChangedNode parentNode = ProcessTreeForNode(parentPath);

            string name = WorkspacePath.GetItemName(path);

            TreeChangedNode newNode = new TreeChangedNode(
                name, null, TreeNodeStatus.Added);
            newNode.Xlink = xlink;
            newNode.CheckedOut = true;
            parentNode.AddChildWithoutChecks(newNode);
        }

        internal void EditXlink(
            string path, Xlink xlink)
        {
            TreeChangedNode node = ProcessTreeForNode(path);
            node.Xlink = xlink;
            node.CheckedOut = true;
        }

        /// <summary>
        /// Scans the raw Children list and returns the first entry with that name, whatever its
        /// status, so deleted and moved-source entries are found too.
        /// </summary>
        TreeChangedNode GetRawChild(TreeNode node, string childName)
        {
            if (!node.HasChildren)
                return null;

            foreach (TreeChangedNode child in node.Children)
            {
                if (child.Name == childName)
                    return child;
            }

            return null;
        }

        internal void PrintChangesTree()
        {
            Print ("/", mRootChangesNode, 0);
        }

        /// <summary>
        /// Writes one Debug line per node, indented one space per level. When a revision is
        /// present, the line includes the revision id, changeset and checkout flag. It then
        /// recurses into the children.
        /// </summary>
        void Print(string path, Codice.Client.Commands.Tree.TreeChangedNode node, int indentLevel)
        {
            if (node.RevInfo != null)
                Debug.WriteLine (string.Format ("{0}{1} {2} RevId {3} cs {4} CO:{5}",
                    "".PadLeft (indentLevel), path, node.Status.ToString(), node.RevInfo.Id, node.RevInfo.Changeset, node.CheckedOut));
            else
                Debug.WriteLine (string.Format ("{0}{1} {2}",
                    "".PadLeft (indentLevel), path, node.Status.ToString()));

            if (node.Children == null)
                return;

            foreach (TreeChangedNode child in node.Children)
                Print (WorkspacePath.CombineCmPath (path, child.Name), child, indentLevel + 1);
        }

        /// <summary>
        /// Walks from the changes root and the server root together.
        /// </summary>
        protected override TreeChangedNode ProcessTreeForNode(string cmpath)
        {
            return ProcessTreeForNode(
                GetCurrentChangesTree(), mTreeRoot,
                cmpath);
        }

        /// <summary>
        /// Returns null for anything that isn't a TreeNode or has no children. This lets the walk
        /// continue below nodes that exist only in the changes tree.
        /// </summary>
        protected override object GetTreeChildByName(string name, object node)
        {
            TreeNode treeNode = node as TreeNode;

            if (treeNode == null || treeNode.Children == null)
                return null;

            return treeNode.GetChildByName(name);
        }

        /// <summary>
        /// Copies the name and revision into a Normal node and carries over the xlink when the
        /// server node is one. A null node fails the assertion.
        /// </summary>
        protected override TreeChangedNode BuildTreeChangedNodeFromTreeNode(object treeNode)
        {
            TreeNode node = treeNode as TreeNode;

            CmAssert.AssertIsNotNull(node);

            TreeChangedNode child = new TreeChangedNode(node.Name, node.RevInfo, TreeNodeStatus.Normal);

            if (XlinkTreeNode.IsXlinkNode(node))
                child.Xlink = XlinkTreeNode.GetXlink(node);

            return child;
        }

        /// <summary>
        /// The root is created on first use from mTreeRoot.
        /// </summary>
        protected internal override TreeChangedNode GetCurrentChangesTree()
        {
            if (mRootChangesNode == null)
            {
                mRootChangesNode = new TreeChangedNode(
                    mTreeRoot.Name,
                    mTreeRoot.RevInfo,
                    TreeNodeStatus.Normal);
            }

            return mRootChangesNode;
        }

        TreeNode mTreeRoot;
        TreeChangedNode mRootChangesNode = null;

        static readonly LogWrapper.ILog mLog = LogWrapper.LogManager.GetLogger("import");
    }
}
