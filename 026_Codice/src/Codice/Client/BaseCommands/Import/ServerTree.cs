/*
 * Keeps an editable copy of a repository tree for the import process and applies moves, deletes,
 * adds and copies to it by path. Nodes handed in may share child lists with trees held elsewhere.
 * Each edit therefore first walks its path through GetNodeToModify, which clones every node on the
 * way that is not yet in mClonedNodesCache and swaps the clone into its parent, and only the
 * clones are then changed. A set of loaded item ids is built the first time IsItemLoaded is called
 * and, once it exists, Add, Copy and Delete keep it up to date. CheckTreeContent compares the copy
 * with another tree and throws when they differ.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Import
{
    public class ServerTree
    {
        /// <summary>
        /// Only the root is cloned here, with a new list of the same child references; deeper nodes
        /// are cloned when a path through them is edited.
        /// </summary>
        public ServerTree(TreeNode root)
        {
            mTreeRoot = BuildClonedNode(root);
        }

        internal TreeNode Root { get { return mTreeRoot; } }

        /// <summary>
        /// Lookup that clones nothing: "/src/a.cs" splits into "", "src" and "a.cs", so the walk
        /// starts at index 1 below the root and returns null at the first name not found.
        /// </summary>
        public TreeNode Find(string cmpath)
        {
            if (cmpath == "/")
                return mTreeRoot;

            TreeNode parentNode = mTreeRoot;

            string[] components = cmpath.Split('/');

            for (int i = 1; i < components.Length; i++)
            {
                parentNode = parentNode.GetChildByName(components[i]);
                if (parentNode == null)
                    return null;
            }
            return parentNode;
        }

        /// <summary>
        /// When the source parent, the source node or the destination parent is not found, a
        /// warning with the changeset mark is logged and the rest of the move is skipped.
        /// </summary>
        internal void Move(string src, string dst, string csetMark)
        {
            string parentSrcPath = WorkspacePath.GetParentDirectory(src, '/');
            string parentDstPath = WorkspacePath.GetParentDirectory(dst, '/');

            TreeNode parentNode = GetNodeToModify(parentSrcPath);

            if (parentNode == null)
            {
                mLog.WarnFormat("Error trying to move [{0}] to [{1}] in server tree: the parent of src path wasn't found. mark: {2}", src, dst, csetMark);
                return;
            }

            string srcName = WorkspacePath.GetName(parentSrcPath, src, '/');
            TreeNode node = parentNode.GetChildByName(srcName);

            if (node == null)
            {
                mLog.WarnFormat("Error trying to move [{0}] to [{1}] in server tree: the node wasn't found. mark: {2}",
                    src, dst, csetMark);
                return;
            }

            parentNode.RemoveChild(node);

            TreeNode newParentNode = GetNodeToModify(parentDstPath);

            if (newParentNode == null)
            {
                mLog.WarnFormat("Error trying to move [{0}] to [{1}] in server tree: the parent of dst path wasn't found. mark: {2}", src, dst, csetMark);
                return;
            }

            string dstName = WorkspacePath.GetName(parentDstPath, dst, '/');

            // Clone to avoid moving it also in other trees
            node = BuildClonedNode(node);
            // The new name is set on the clone, and AddChild then checks it against the
            // destination's existing names, throwing CmException on a clash.
            node.Name = dstName;
            newParentNode.AddChild(node);
        }

        /// <summary>
        /// Removes the node and, if the loaded-id set already exists, the item ids of its whole
        /// subtree.
        /// </summary>
        internal void Delete(string path)
        {
            string parentPath = WorkspacePath.GetParentDirectory(path, '/');

            TreeNode parentNode = GetNodeToModify(parentPath);

            if (parentNode == null)
            {
                mLog.WarnFormat("Error trying to remove [{0}] from server tree: the parent path wasn't found", path);
                return;
            }

            string name = WorkspacePath.GetName(parentPath, path, '/');
            TreeNode node = parentNode.GetChildByName(name);

            if (node == null)
            {
                mLog.WarnFormat("Error trying to remove [{0}] from server tree: the node wasn't found", path);
                return;
            }

            parentNode.RemoveChild(node);

            if (mLoadedItemIdsCache == null)
                return;

            RemoveFromLoadedItemCache(node, mLoadedItemIdsCache);
        }

        /// <summary>
        /// Builds the new subtree from addInfo recursively, with duplicate-name checks at each
        /// level, and merges all of its item ids into the loaded-id set once that set exists.
        /// </summary>
        internal void Add(string cmpath, AddInfo addInfo)
        {
            string path = WorkspacePath.GetParentDirectory(cmpath);

            TreeNode parentNode = GetNodeToModify(path);

            if (parentNode == null)
            {
                mLog.WarnFormat("Error trying to add [{0}] in server tree: the parent path wasn't found", cmpath);
                return;
            }

            addInfo.Name = WorkspacePath.GetName(path, cmpath);

            TreeNode addedNode = AddTreeNode(addInfo);
            parentNode.AddChild(addedNode);

            if (mLoadedItemIdsCache == null || addedNode.RevInfo == null)
                return;

            mLoadedItemIdsCache.UnionWith(BuildLoadedItemCache(addedNode));
        }

        /// <summary>
        /// Adds a childless node at cmpath, or, when a node already sits there, overwrites its
        /// revision info and protection in place; the path walk has already cloned that node, so
        /// trees sharing the old node keep their values.
        /// </summary>
        internal void Copy(
            string cmpath,
            RevisionInfo revInfo,
            int fsprot)
        {
            string path = WorkspacePath.GetParentDirectory(cmpath);

            TreeNode parentNode = GetNodeToModify(path);

            if (parentNode == null)
            {
                mLog.WarnFormat("Error trying to add [{0}] in server tree: the parent path wasn't found", cmpath);
                return;
            }

            string name = WorkspacePath.GetName(path, cmpath);

            TreeNode nodeToModify = GetNodeToModify(cmpath);

            if (nodeToModify == null)
            {
                TreeNode node = new TreeNode(name, revInfo, fsprot);
                parentNode.AddChild(node);
            }
            else
            {
                // Modify an existing node
                nodeToModify.RevInfo = revInfo;
                nodeToModify.ItemFSProtection = fsprot;
            }

            if (mLoadedItemIdsCache == null)
                return;

            // Only the copied node's id is recorded; ids of children kept under an overwritten
            // node stay as they were.
            mLoadedItemIdsCache.Add(revInfo.ItemId);
        }

        /// <summary>
        /// The first call scans the whole tree to build the set; later edits update it one change
        /// at a time instead of rebuilding it.
        /// </summary>
        internal bool IsItemLoaded(long itemId)
        {
            if (mLoadedItemIdsCache == null)
                mLoadedItemIdsCache = BuildLoadedItemCache(mTreeRoot);

            return mLoadedItemIdsCache.Contains(itemId);
        }

        internal void CheckTreeContent(TreeNode tree)
        {
            DoCheckContent("/", mTreeRoot, tree);
        }

        /// <summary>
        /// Compares child counts and, for each server child, looks for a local child of the same
        /// name; together these mean the name sets match, while revision info is not compared.
        /// NotifyDifferences always throws, so the recursive call is only reached with a local node
        /// that was found.
        /// </summary>
        void DoCheckContent(
            string path,
            TreeNode localNode,
            TreeNode serverNode)
        {
            if (localNode.ChildrenCount != serverNode.ChildrenCount)
            {
                NotifyDifferences(path, localNode, serverNode);
            }

            if (!serverNode.HasChildren)
                return;

            foreach (TreeNode serverChildNode in serverNode.Children)
            {
                TreeNode localSameNameChildNode =
                    localNode.GetChildByName(serverChildNode.Name);

                if (localSameNameChildNode == null)
                {
                    System.Console.WriteLine("The node {0} is missing in the local tree",
                        CombineCmPath(path, serverChildNode.Name));
                    NotifyDifferences(path, localNode, serverNode);
                }

                DoCheckContent(
                    CombineCmPath(path, localSameNameChildNode.Name),
                    localSameNameChildNode,
                    serverChildNode);

                continue;
            }
        }

        void NotifyDifferences(
            string path,
            TreeNode localNode,
            TreeNode serverNode)
        {
            PrintChildren("Local tree", path, localNode);
            PrintChildren("Server tree", path, serverNode);
            
            throw new Exception("The cached and server trees are different");
        }

        void PrintChildren(
            string treeName,
            string path,
            TreeNode node)
        {
            System.Console.WriteLine(treeName + ":");

            if (!node.HasChildren)
                return;

            foreach(TreeNode child in node.Children)
            { 
                System.Console.WriteLine("\t" + CombineCmPath(path, child.Name));
            }
        }

        string CombineCmPath(string folder, string item)
        {
            return WorkspacePath.CombineCmPath(folder, item);
        }

        TreeNode AddTreeNode(AddInfo node)
        {
            TreeNode result = new TreeNode(node.Name, node.RevInfo, node.ItemFSProtection);

            if (node.Children == null || node.Children.Count == 0)
                return result;

            foreach (AddInfo child in node.Children)
            {
                result.AddChild(AddTreeNode(child));
            }

            return result;
        }

        /// <summary>
        /// Walks like Find but makes the path writable: each child this tree has not cloned yet is
        /// cloned, put in its parent's place by item id, and the walk continues on the clone. For
        /// "/a/b", nodes a and b become this tree's own instances, while their children are still
        /// shared.
        /// </summary>
        public TreeNode GetNodeToModify(string path)
        {
            // Special case to speed up a bit
            if (path == "/")
                return mTreeRoot;

            string[] pathElems = path.Split('/');

            TreeNode parentNode = mTreeRoot;

            for (int i = 1; i < pathElems.Length; i++)
            {
                TreeNode child = parentNode.GetChildByName(pathElems[i]);

                if (child == null)
                    return null;

                if (!mClonedNodesCache.ContainsKey(child.ItemId))
                {
                    child = BuildClonedNode(child);
                    TreeFastImportNode.ReplaceChildByItemId(parentNode, child, child.ItemId);
                }

                parentNode = child;
            }

            return parentNode;
        }

        /// <summary>
        /// Keeps one clone per item id: a cached clone is reused, otherwise a new node is created
        /// and cached. In both cases its child list is reset to a fresh copy of the source node's
        /// list, so list edits do not reach the source, though the child nodes themselves stay
        /// shared.
        /// </summary>
        internal TreeNode BuildClonedNode(
            TreeNode node)
        {
            TreeNode result;

            bool bCloned = mClonedNodesCache.ContainsKey(node.ItemId);

            if (bCloned)
            {
                result = mClonedNodesCache[node.ItemId];
            }
            else
            {
                result = InstanceNode(node);
                mClonedNodesCache.Add(node.ItemId, result);
            }

            if (!node.HasChildren)
                return result;

            TreeFastImportNode.SetChildren(result, node, true);

            return result;
        }

        TreeNode InstanceNode(
            TreeNode node)
        {
            if (XlinkTreeNode.IsXlinkNode(node))
            {
                Xlink xlinkData  = XlinkTreeNode.GetXlink(node);

                // An xlink node is rebuilt as an XlinkTreeNode with a null RevInfo, carrying its
                // Xlink over, so the clone keeps its xlink type.
                return new XlinkTreeNode(new TreeNode(node.Name, null, node.ItemFSProtection), xlinkData);
            }

            return new TreeNode(node.Name, node.RevInfo, node.ItemFSProtection);
        }

        /// <summary>
        /// Depth-first walk with an explicit stack; the root must have revision info, while a child
        /// without it is skipped together with its subtree.
        /// </summary>
        static HashSet<long> BuildLoadedItemCache(TreeNode treeRoot)
        {
            HashSet<long> result = new HashSet<long>();

            result.Add(treeRoot.RevInfo.ItemId);

            if (treeRoot.ChildrenCount == 0)
                return result;

            Stack<TreeNode> pendingNodes = new Stack<TreeNode>();

            pendingNodes.Push(treeRoot);

            while (pendingNodes.Count > 0)
            {
                TreeNode currentNode = pendingNodes.Pop();

                foreach (TreeNode child in currentNode.Children)
                {
                    if (child.RevInfo == null)
                        continue;

                    result.Add(child.RevInfo.ItemId);

                    if (child.ChildrenCount == 0)
                        continue;

                    pendingNodes.Push(child);
                }
            }
            return result;
        }

        /// <summary>
        /// Mirrors BuildLoadedItemCache but removes ids instead of adding them; a node without
        /// revision info ends the removal at once.
        /// </summary>
        static void RemoveFromLoadedItemCache(TreeNode node, HashSet<long> cache)
        {
            if (node.RevInfo == null)
                return;

            cache.Remove(node.RevInfo.ItemId);

            if (node.ChildrenCount == 0)
                return;

            Stack<TreeNode> pendingNodes = new Stack<TreeNode>();

            pendingNodes.Push(node);

            while (pendingNodes.Count > 0)
            {
                node = pendingNodes.Pop();

                foreach(TreeNode child in node.Children)
                {
                    if (child.RevInfo == null)
                        continue;

                    cache.Remove(child.RevInfo.ItemId);

                    if (child.ChildrenCount == 0)
                        continue;

                    pendingNodes.Push(child);
                }
            }
        }

        /// <summary>
        /// Keyed by boxed item id; once a node's item id is a key here, the node counts as this
        /// tree's own and is not cloned again.
        /// </summary>
        Dictionary<object, TreeNode> mClonedNodesCache = new Dictionary<object, TreeNode>();

        HashSet<long> mLoadedItemIdsCache;

        readonly TreeNode mTreeRoot;

        static readonly ILog mLog = LogManager.GetLogger("import");
    }
}
