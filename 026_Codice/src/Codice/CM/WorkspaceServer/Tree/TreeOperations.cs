/*
 * Keeps a tree of TreeChangedNode objects that records pending changes over a base tree, which
 * subclasses supply through the abstract hooks. Most public operations start with
 * ProcessTreeForNode. It walks a slash-separated path and creates any missing changed node from
 * the matching base-tree node. The operation then changes the status, revision or protection of
 * the node it found. Move, Copy and RebaseCheckedOutItem choose what to do from the node's current
 * status. Checkin passes the changes to a ChangesRemover and resets the whole tree when the
 * remover asks for it. GetChangesTree, MoveWithoutCreatingChanges and UnloadChanges look nodes up
 * without creating the node itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.Tree;
using Codice.Client.Commands.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.Tree.Changes;

namespace Codice.CM.WorkspaceServer.Tree
{
    public abstract class TreeOperations
    {
        public abstract void CleanChanges();
        protected internal abstract TreeChangedNode GetCurrentChangesTree();
        /// <summary>
        /// Implementations return the changed node for cmpath and create it and its ancestors when
        /// they are missing. The protected overload below does that walk once it is given both
        /// roots.
        /// </summary>
        protected abstract TreeChangedNode ProcessTreeForNode(string cmpath);
        protected abstract object GetTreeChildByName(string name, object node);
        protected abstract TreeChangedNode BuildTreeChangedNodeFromTreeNode(object treeNode);

        public void Checkout(string cmpath)
        {
            TreeChangedNode node = ProcessTreeForNode(cmpath);
            node.CheckedOut = true;
        }

        public void SetItemFSProtection(string cmpath, int itemFSProtection)
        {
            TreeChangedNode node = ProcessTreeForNode(cmpath);
            // The current protection goes to SetAsReplacedFsProtection before it is overwritten.
            // Swapping these two lines would record the new value as the replaced one.
            node.SetAsReplacedFsProtection(node.ItemFSProtection);
            node.ItemFSProtection = itemFSProtection;
        }

        public void RebaseCheckedOutItem(string cmpath, RevisionInfo newRevInfo)
        {
            // This is only a lookup, so an item with no recorded change is not created here and
            // fails the check below.
            TreeChangedNode node = GetChangesTree(cmpath);

            CmAssert.CheckNull(node, "The item to rebase wasn't found");

            // A node that isn't replaced must already be checked out and only takes the new
            // revision. A replaced node is turned into a checked-out node carrying newRevInfo.
            if (!node.Replaced)
            {
                // checked out to proceed checkin
                CmAssert.AssertTrue(node.CheckedOut,
                    "The item to rebase has to be checked out");

                node.UpdateRevisionInfo(newRevInfo);
                // ItemFSProtection is not changed because it's not set for this operation
                return;
            }

            node.CheckedOut = true;
            node.SetAsReplaced(null);
            node.UpdateRevisionInfo(newRevInfo);

            // ItemFSProtection is not changed because if the item has
            // been replaced, it is still the same item - it's a rebase

            // Don't leave any copied/replaced items with no changes!
            if (!node.Copied)
                return;

            // A copied node becomes Normal, so after the rebase it only shows as checked out with
            // the new revision.
            node.Status = TreeNodeStatus.Normal;
        }

        public void Copy(
            string cmpath,
            RevisionInfo revInfo,
            int fsProtection,
            RevisionInfo replacedRevInfo,
            int replacedFsProtection)
        {
            TreeChangedNode node = ProcessTreeForNode(cmpath);

            // Added nodes can't take a copy, and neither can checked-out nodes that aren't copied
            // (checked below). Both raise NotSupportedException.
            if (node.Added)
                throw new NotSupportedException();

            // Copying onto a node that is already copied only refreshes its revision and
            // protection. Nothing is passed to SetAsReplaced or SetAsReplacedFsProtection here.
            if (node.Copied)
            {
                node.UpdateRevisionInfo(revInfo);
                node.ItemFSProtection = fsProtection;
                return;
            }

            if (node.CheckedOut)
                throw new NotSupportedException();

            // A Normal or moved-destination node becomes a replace. A Normal node switches to
            // Copied, while a moved destination keeps its status and only takes the new revision
            // and protection.
            if (node.Normal || node.MovedDst)
            {
                // This is a replace and the old version information must be saved
                if (replacedRevInfo != null)
                    node.SetAsReplaced(replacedRevInfo);

                // Same goes for the old file system protection
                if (replacedFsProtection != NEW_REPLACED_FSPROTECTION)
                    node.SetAsReplacedFsProtection(replacedFsProtection);

                if (node.Normal)
                    node.Status = TreeNodeStatus.Copied;

                node.UpdateRevisionInfo(revInfo);
                node.ItemFSProtection = fsProtection;
                return;
            }

            // Any status not handled above ends here.
            throw new NotSupportedException();
        }

        public void Checkin(
            string cmBasePath,
            TreeChangedNode changes,
            TreeNode resultTree)
        {
            // A null changes tree means there is nothing to check in, so neither the remover nor
            // CleanChanges runs.
            if (changes == null)
                return;

            ChangesRemover remover = GetChangesRemover(cmBasePath);

            remover.RemoveChanges(cmBasePath, changes, resultTree);

            // The remover decides whether the whole changes tree must be reset. If not, only what
            // RemoveChanges took out is gone.
            if (!remover.IsCleanAllNeeded())
                return;

            CleanChanges();
        }

        /// <summary>
        /// Subclasses can override this to supply another remover. The default ignores cmBasePath
        /// and works on the whole current changes tree.
        /// </summary>
        protected virtual ChangesRemover GetChangesRemover(string cmBasePath)
        {
            return new ChangesRemover(GetCurrentChangesTree());
        }

        public void Add(string cmpath, AddInfo info)
        {
            // Only the parent is materialized here; ProcessAddedNodes builds the new node. The
            // caller's info.Name is overwritten, so whatever name it held before is replaced by
            // the one derived from cmpath.
            string parentpath = WorkspacePath.GetParentDirectory(cmpath);

            TreeChangedNode parentChangedNode = ProcessTreeForNode(parentpath);

            info.Name = WorkspacePath.GetName(parentpath, cmpath);

            ProcessAddedNodes(parentChangedNode, new AddInfo[] { info });
        }

        public void Delete(string cmpath)
        {
            TreeChangedNode node = ProcessTreeForNode(cmpath);

            CmAssert.CheckNull(node, "The item to delete wasn't found");

            ChangedNodeDeleter.Delete(node);
        }

        public void Move(string srcPath, string dstPath)
        {
            if (srcPath == dstPath)
                return;

            // The source, the destination parent and the source parent are materialized in that
            // order, so all three exist in the changes tree before any of them is changed.
            TreeChangedNode srcNode = ProcessTreeForNode(srcPath);

            CmAssert.CheckNull(srcNode, "The item to move wasn't found");

            TreeChangedNode dstParentNode = ProcessTreeForNode(
                WorkspacePath.GetParentDirectory(dstPath));

            CmAssert.CheckNull(
                dstParentNode,
                "The move destination wasn't found");

            TreeChangedNode srcParentNode = ProcessTreeForNode(
                WorkspacePath.GetParentDirectory(srcPath));

            CmAssert.CheckNull(
                srcParentNode,
                "The move source wasn't found");

            string name = WorkspacePath.GetItemName(dstPath);

            // An added node is just renamed and moved
            // A replaced node doesn't have any deleted node, just moved
            // A checked-out node must be left with a deleted node on its place
            // and a new node replacing it. The checked-out one must be moved
            // A simple copied node is just renamed and moved
            if (srcNode.Added || srcNode.SimpleCopied)
            {
                // These nodes are only renamed, and relinked when the parent differs. No moved
                // pair is created for them.
                srcNode.Name = name;
                if (srcParentNode == dstParentNode)
                    return;

                srcParentNode.RemoveChild(srcNode);
                dstParentNode.AddChild(srcNode);
                return;
            }

            // Moved nodes don't create changes unless they were
            // copied, altered or moved inside (=doesn't match the server)
            // or contain changes (used to create the srcNode in the first place)
            if (srcNode.MovedDst)
            {
                // The moved-destination node is taken out first. It is either placed under the new
                // parent or, when the move sends it back to its source, dropped together with its
                // moved-source partner.
                TreeMovedNode movedDst = srcNode as TreeMovedNode;

                CmAssert.AssertIsNotNull(movedDst);

                TreeMovedNode movedSrc = movedDst.GetSource();

                CmAssert.AssertIsNotNull(movedSrc);

                TreeChangedNode movedDstParentNode = movedDst.Parent;
                TreeChangedNode movedSrcParentNode = movedSrc.Parent;

                movedDstParentNode.RemoveChild(movedDst);

                // Example: move /a/x to /b/y, then move /b/y back to /a/x. The second call finds
                // the moved-source node x under /a, so both halves of the move disappear.
                if (movedSrcParentNode == dstParentNode &&
                    movedSrc.Name == name)
                {
                    // node back to source location
                    movedSrcParentNode.RemoveChild(movedSrc);

                    // But keep the changes
                    if (movedDst.CheckedOut || movedDst.HasChildren)
                    {
                        // Pending checkout or child changes are kept as a regular changed node
                        // under the original name instead of as a moved pair.
                        srcNode = TreeMovedNodeConverter.ConvertMovedToNormalChangedNode(movedDst);
                        srcNode.Name = name;
                        dstParentNode.AddChild(srcNode);
                    }
                    return;
                }

                movedDst.Name = name;
                dstParentNode.AddChild(movedDst);
                return;
            }

            TreeMovedNode srcMovedNode;
            TreeMovedNode dstMovedNode;

            // Any other node is split into a moved-source node and a moved-destination node.
            TreeMovedNodeConverter.CreateMovedNodesFromChangedNode(srcNode, out srcMovedNode, out dstMovedNode);

            // The moved-source node takes srcNode's place under the old parent. AddNodeCache skips
            // moved sources, so a later Add can still reuse that name.
            srcParentNode.RemoveChild(srcNode);

            // Create a deleted node to keep track of the moved node deletion
            srcParentNode.AddChild(srcMovedNode);

            dstMovedNode.Name = name;
            dstParentNode.AddChild(dstMovedNode);
        }

        protected void MoveWithoutCreatingChanges(string srcPath, string dstPath)
        {
            if (srcPath == dstPath)
                return;

            // Only a node that already exists in the changes tree is moved. A path with no
            // recorded changes is left alone.
            TreeChangedNode srcNode = TreeWalker.GetNodeForPath(srcPath, GetCurrentChangesTree()) as TreeChangedNode;
            if (srcNode == null)  // not found
                return;

            TreeChangedNode srcParentNode = ProcessTreeForNode(
                WorkspacePath.GetParentDirectory(srcPath));

            CmAssert.CheckNull(
                srcParentNode,
                "The move source wasn't found");

            TreeChangedNode dstParentNode = ProcessTreeForNode(
                WorkspacePath.GetParentDirectory(dstPath));

            CmAssert.CheckNull(
                dstParentNode,
                "The move destination wasn't found");

            // The node is relinked and renamed as it is. Unlike Move, there is no status change
            // and no moved pair.
            srcParentNode.RemoveChild(srcNode);
            srcNode.Name = WorkspacePath.GetItemName(dstPath);
            dstParentNode.AddChild(srcNode);
        }

        /// <summary>
        /// Only a lookup, so nothing is created. The as-cast yields null for any result that isn't
        /// a TreeChangedNode.
        /// </summary>
        protected TreeChangedNode GetChangesTree(string cmPath)
        {
            return TreeWalker.GetNodeForPath(
                cmPath, GetCurrentChangesTree()) as TreeChangedNode;
        }

        /// <summary>
        /// Builds a separate tree that holds only the path skeletons of cmpaths. Every node is
        /// Normal and copies the name and RevInfo of its counterpart in changesTree. Each path must
        /// exist in changesTree, because the counterpart is dereferenced when a node is created.
        /// Example: "/a/b" and "/a/c" give a root with one child a, which holds b and c.
        /// </summary>
        protected TreeChangedNode BuildNormalizedChangesTreeFromPaths(
            TreeChangedNode changesTree,
            string[] cmpaths)
        {
            TreeChangedNode newChangesTree = new TreeChangedNode(
                changesTree.Name, changesTree.RevInfo, TreeNodeStatus.Normal);

            foreach (string cmpath in cmpaths)
            {
                TreeChangedNode rootChangesTree = changesTree;
                TreeChangedNode currentNewNode = newChangesTree;

                // The root already exists in the new tree, so "/" adds nothing.
                if (cmpath == "/")
                    continue;

                // The leading slash makes the first element empty, so the walk starts at index 1.
                // For example, "/a/b" splits into "", "a", "b".
                string[] pathSplit = cmpath.Split(new char[] { '/' });

                for (int i = 1; i < pathSplit.Length; ++i)
                {
                    string item = pathSplit[i];

                    TreeChangedNode newChild = currentNewNode.GetChildByName(item) as
                        TreeChangedNode;

                    TreeChangedNode changedChild = rootChangesTree.GetChildByName(item) as
                        TreeChangedNode;

                    if (newChild == null)
                    {
                        newChild = new TreeChangedNode(
                            changedChild.Name, changedChild.RevInfo, TreeNodeStatus.Normal);

                        currentNewNode.AddChild(newChild);
                    }

                    // Both cursors advance even when the new node already existed, so shared
                    // prefixes are reused rather than duplicated.
                    rootChangesTree = changedChild;
                    currentNewNode = newChild;
                }
            }

            return newChangesTree;
        }

        /// <summary>
        /// Hook for how a path appears in the exception thrown by ProcessTreeForNode. The default
        /// shows cmpath unchanged.
        /// </summary>
        protected virtual string DisplayErrorPath(string cmpath)
        {
            return cmpath;
        }

        /// <summary>
        /// Walks the changes tree and the base tree side by side and returns the node for the last
        /// path component. Wherever the changes tree lacks a child, it adds one built from the base
        /// node. An intermediate component found in neither tree throws. For the last component, a
        /// null base child is passed to BuildTreeChangedNodeFromTreeNode as it is. Nodes that exist
        /// only in the changes tree, such as added ones, are followed with a null base node.
        /// </summary>
        protected TreeChangedNode ProcessTreeForNode(TreeChangedNode changedNode, object treeNode, string cmpath)
        {
            if (cmpath == "/")
                return changedNode;

            string[] pathSplit = cmpath.Split(new char[] { '/' });

            for (int i = 1; i < pathSplit.Length; ++i)
            {
                string item = pathSplit[i];

                TreeChangedNode changedChild = changedNode.GetChildByName(item) as
                    TreeChangedNode;

                object treeChild = GetTreeChildByName(item, treeNode);

                if (treeChild == null && i < pathSplit.Length - 1 && changedChild == null)
                {
                    throw new Exception(string.Format("Can't find item {0} in tree",
                                                  DisplayErrorPath(cmpath)));
                }

                if (changedChild == null)
                {
                    changedChild = BuildTreeChangedNodeFromTreeNode(treeChild);

                    changedNode.AddChild(changedChild);
                }

                changedNode = changedChild;
                treeNode = treeChild;
            }

            return changedNode;
        }

        /// <summary>
        /// Removes the node and its whole subtree from the changes tree. The next
        /// ProcessTreeForNode for this path rebuilds it from the base tree. A path with no changed
        /// node does nothing.
        /// </summary>
        protected void UnloadChanges(string cmPath)
        {
            TreeChangedNode node = TreeWalker.GetNodeForPath(
                cmPath, GetCurrentChangesTree()) as TreeChangedNode;

            if (node == null)  // not found
                return;

            string parentPath = WorkspacePath.GetParentDirectory(cmPath);

            TreeChangedNode parentNode = TreeWalker.GetNodeForPath(
                parentPath,
                GetCurrentChangesTree()) as TreeChangedNode;

            parentNode.RemoveChild(node);
        }

        protected void MarkXlinkAsCheckedIn(string cmpath)
        {
            // The node is materialized first, so an item with no recorded change is built from the
            // base tree before the Xlinked check.
            TreeChangedNode node = ProcessTreeForNode(cmpath);

            // Don't use node.xlink != null as that's an internal status
            // and won't match the logic that will be triggered in the
            // client when 2 somebody else does a NOT XLINK -> XLINK
            CmAssert.AssertTrue(node.Xlinked,
                "Only an xlinked changed node can be set as checked-in");

            node.SetAsCheckedInXlink();
        }

        /// <summary>
        /// Returns a clone set up as a checked-out revision on branch coBrId, owned by the current
        /// user. For example, a revision with Id 42 yields a clone with Id -1 and ParentId 42.
        /// </summary>
        public static RevisionInfo CheckoutRevision(RevisionInfo revInfo, long coBrId)
        {
            RevisionInfo checkedoutRevInfo = RevisionInfoCloner.CloneRevision(revInfo);

            checkedoutRevInfo.Id = -1;
            checkedoutRevInfo.ParentId = revInfo.Id;
            checkedoutRevInfo.BranchId = coBrId;
            checkedoutRevInfo.Owner = UserInfo.Get().GetCurrentSEID();
            checkedoutRevInfo.CheckedOut = true;

            return checkedoutRevInfo;
        }

        /// <summary>
        /// Creates one Added, checked-out node for each AddInfo under node, then recurses into that
        /// entry's Children, so a whole added subtree is built in one call. A null or empty list
        /// does nothing. Each level builds its own name cache, so duplicates are detected only
        /// among siblings.
        /// </summary>
        void ProcessAddedNodes(TreeChangedNode node, IList infos)
        {
            if (infos == null || infos.Count == 0)
                return;

            AddNodeCache cache = new AddNodeCache(node);

            foreach (AddInfo added in infos)
            {
                TreeChangedNode newNode = new TreeChangedNode(
                    added.Name, added.RevInfo, TreeNodeStatus.Added);
                newNode.CheckedOut = true;
                newNode.ItemFSProtection = added.ItemFSProtection;

                // The duplicate check runs before linking, because AddChildWithoutChecks does no
                // check of its own. The node is then cached so that later siblings in the same
                // batch are compared against it.
                cache.CheckDuplicatedChildren(newNode, node.Name);

                node.AddChildWithoutChecks(newNode);
                cache.AddChildNodeToCache(newNode);
                ProcessAddedNodes(newNode, added.Children);
            }
        }

        /// <summary>
        /// Copy skips SetAsReplacedFsProtection when it receives this value.
        /// </summary>
        const int NEW_REPLACED_FSPROTECTION = -2;

        /// <summary>
        /// Name index of one parent's children, used while adding a batch. Existing children are
        /// loaded once, and each new child is added to the index after it passes the duplicate
        /// check.
        /// </summary>
        class AddNodeCache
        {
            public AddNodeCache(TreeChangedNode node)
            {
                mChildCache = BuildChildCache(node);
            }

            public void CheckDuplicatedChildren(
                TreeChangedNode childNode, string parentName)
            {
                // A child with Deleted status never counts as a clash.
                if (childNode.Status == TreeNodeStatus.Deleted)
                    return;

                if (!mChildCache.ContainsKey(childNode.Name))
                    return;

                throw new CmException(
                    "TREE_CANT_ADD_DUPLICATED_NAME",
                    new object[] { childNode.Name, parentName });
            }

            public void AddChildNodeToCache(
                TreeChangedNode childNode)
            {
                mChildCache.Add(childNode.Name, childNode);
            }

            private Dictionary<string, TreeChangedNode> BuildChildCache(
                TreeChangedNode node)
            {
                Dictionary<string, TreeChangedNode> cache =
                    new Dictionary<string, TreeChangedNode>();

                if (node.Children == null)
                    return cache;

                // Deleted and moved-source children are left out, so added items can reuse their
                // names. The default dictionary comparer makes the match case-sensitive.
                foreach (TreeChangedNode child in node.Children)
                {
                    if (child.Deleted)
                        continue;

                    if (child.MovedSrc)
                        continue;

                    cache.Add(child.Name, child);
                }

                return cache;
            }

            Dictionary<string, TreeChangedNode> mChildCache;
        }
    }
}
