/*
 * Locates workspace tree nodes by cm path or client path, matching child names one by one from the
 * root node, and can read and fill a cache of directory nodes. The SearchPathOptions flags say
 * whether the path is already clean, whether it is a cm path, whether the search may stop at the
 * deepest existing node, and whether to return the node's original parent. An original parent
 * differs from the tree parent only for a transformed node under a move rule; it is traced through
 * the rules finder to the source directory of the moved item. UpdateRootNode can replace the root,
 * and every lookup reads the current one.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.Tree
{
    internal class WorkspaceNodeSearcher
    {
        /// <summary>
        /// Flags combine with |, and IsOptionEnabled requires every bit of the tested flag to be
        /// set.
        /// </summary>
        [System.Flags]
        internal enum SearchPathOptions
        {
            None = 0,
            IsCleanPath = 1,
            LastControlledNodeOnPath = 2,
            IsCmPath = 4,
            ReturnOriginalParent = 8
        }

        internal WorkspaceNodeSearcher(
            WorkspaceInfo wkInfo,
            WorkspaceTreeNode root,
            string pathStrSeparator,
            WorkspaceTransformerRulesFinder rulesFinder)
        {
            mWkInfo = wkInfo;
            mRootNode = root;
            mPathStrSeparator = pathStrSeparator;
            mRulesFinder = rulesFinder;
        }

        internal WorkspaceInfo WkInfo { get { return mWkInfo; } }

        internal void UpdateRootNode(WorkspaceTreeNode root)
        {
            mRootNode = root;
        }

        /// <summary>
        /// Compares by reference with the current root, so a node from a tree replaced by
        /// UpdateRootNode is not the root.
        /// </summary>
        internal bool IsRootNode(WorkspaceTreeNode node)
        {
            return node == mRootNode;
        }

        internal WorkspaceTreeNode GetNodeForPath(string path, SearchPathOptions options)
        {
            return GetNodeForPathWithNodeCache(path, options, null);
        }
        
        /// <summary>
        /// Cleans the path, converts client paths under the workspace to cm paths, tries the cache,
        /// and then walks the tree. The root path returns the root, or null when the original
        /// parent is requested, since the root has none. Client paths outside the workspace return
        /// null.
        /// </summary>
        internal WorkspaceTreeNode GetNodeForPathWithNodeCache(
            string path, SearchPathOptions options, WorkspaceTreeNodeCache wkNodeCache)
        {
            if (mRootNode == null)
                return null;

            bool bCmPath = IsOptionEnabled(options, SearchPathOptions.IsCmPath);
            if (!IsOptionEnabled(options, SearchPathOptions.IsCleanPath))
            {
                path = WorkspacePath.GetCleanWorkspacePath(path, bCmPath ? "/" : mPathStrSeparator);
            }

            bool bReturnOriginalParent = IsOptionEnabled(options, SearchPathOptions.ReturnOriginalParent);
            if (bCmPath)
            {
                if (path == "/")
                    return bReturnOriginalParent ? null : mRootNode;
            }
            else
            {
                if (PathHelper.IsSamePath(path, mWkInfo.ClientPath))
                    return bReturnOriginalParent ? null : mRootNode;

                if (!PathHelper.IsContainedOn(path, mWkInfo.ClientPath))
                    return null;

                path = WorkspacePath.ClientToCM(path, mWkInfo.ClientPath);
            }

            // A cache hit skips the walk; a miss falls through to full navigation.
            if (wkNodeCache != null)
            {
                WorkspaceTreeNode wkNode = GetNodeForPathFromCache(path, wkNodeCache, mRootNode);
                if (wkNode != null)
                    return bReturnOriginalParent ? GetOriginalParentNode(wkNode) : wkNode;
            }

            return NavigateTreeUntilNode(path, options, wkNodeCache, bReturnOriginalParent);
        }
        
        /// <summary>
        /// Returns the tree parent for plain nodes and for transformed nodes whose rule is not a
        /// move. For a moved node it returns the directory of the rule's source path, resolved from
        /// the root.
        /// </summary>
        internal WorkspaceTreeNode GetOriginalParentNode(WorkspaceTreeNode node)
        {
            if (!TransformedWorkspaceTreeNode.IsTransformedNode(node))
                return node.Parent;

            ExtendedTransformerRule rule = mRulesFinder.GetNodeTransformerRule((TransformedWorkspaceTreeNode)node);
            if (rule.Rule.Transformation != Transformations.Move)
                return node.Parent;

            return GetSrcParentNodeFromTransformerMoveRule((TransformerMoveRule)rule.Rule);
        }

        /// <summary>
        /// Rebuilds node's path, relative to its mount root, as it was before transformations.
        /// Climbing upward, it prepends each plain node's name, and at the root or an xlink node it
        /// roots the accumulated path at "/". A make-root node ends the climb by prefixing the
        /// rule's path. A moved node adds its source item name and continues from the source
        /// parent. Other rule kinds throw NotSupportedException. Example: file f in a plain
        /// directory d under the root gives "/d/f".
        /// </summary>
        internal string GetMountPointRelativeOriginalCmPath(WorkspaceTreeNode node)
        {
            string path = string.Empty;
            while (node != null)
            {
                if (node == mRootNode || XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                {
                    return WorkspacePath.GetCleanWorkspacePath(
                        WorkspacePath.CombineCmPath("/", path), "/");
                }

                if (!TransformedWorkspaceTreeNode.IsTransformedNode(node))
                {
                    path = WorkspacePath.CombineCmPath(node.Name, path);
                    node = node.Parent;
                    continue;
                }

                ExtendedTransformerRule rule = mRulesFinder.GetNodeTransformerRule((TransformedWorkspaceTreeNode)node);
                if (rule.Rule.Transformation == Transformations.MakeRoot)
                {
                    return WorkspacePath.GetCleanWorkspacePath(
                        WorkspacePath.CombineCmPath(rule.Rule.Path, path), "/");
                }

                if (rule.Rule.Transformation != Transformations.Move)
                    throw new NotSupportedException(string.Format(
                        "The rule {0} is not supported", rule.Rule));

                path = WorkspacePath.CombineCmPath(
                    WorkspacePath.GetItemName(rule.Rule.Path),
                    path);

                node = GetSrcParentNodeFromTransformerMoveRule((TransformerMoveRule)rule.Rule);
            }

            // Reached when node is null on entry or the climb runs off the tree before meeting a
            // root.
            return null;
        }

        bool IsOptionEnabled(SearchPathOptions options, SearchPathOptions option)
        {
            return (options & option) == option;
        }

        /// <summary>
        /// On a cache miss for nodePath, the parent is taken from the cache (or is the root for
        /// top-level items) and the child is looked up with GetChild. Only directories are saved,
        /// so a file is found through its cached parent on each lookup. If neither the node nor its
        /// parent is cached, it returns null and the caller walks the tree.
        /// </summary>
        static WorkspaceTreeNode GetNodeForPathFromCache(
            string nodePath, WorkspaceTreeNodeCache wkNodeCache, WorkspaceTreeNode rootNode)
        {
            WorkspaceTreeNode wkNode = wkNodeCache.GetWorkspaceTreeNode(nodePath);
            if (wkNode != null)
                return wkNode;

            // search for the parent
            string parentPath = PathHelper.GetParentPath(nodePath, '/');
            string nodeName = WorkspacePath.GetDirectoryName(nodePath);

            wkNode = parentPath == "/" ? rootNode : wkNodeCache.GetWorkspaceTreeNode(parentPath);
            if (wkNode == null)
                return null;

            wkNode = WorkspaceNodeOperations.GetChild(wkNode, nodeName);
            if (wkNode == null)
                return null;

            if (wkNode.RevInfo.Type == EnumRevisionType.enDirectory)
                wkNodeCache.SaveWorkspaceTreeNode(nodePath, wkNode);

            return wkNode;
        }

        /// <summary>
        /// Walks the path components from the root, jumping to a cached node whenever the prefix so
        /// far is cached. With LastControlledNodeOnPath, a missing component returns the deepest
        /// node found so far, without the original-parent step; without that flag it returns null.
        /// Example: for "/a/b/c" where only /a/b exists, that flag yields b.
        /// </summary>
        WorkspaceTreeNode NavigateTreeUntilNode(
            string path, SearchPathOptions options,
            WorkspaceTreeNodeCache wkNodeCache,
            bool bReturnOriginalParent)
        {
            WorkspaceTreeNode node = mRootNode;

            // Empty entries are dropped, so doubled or trailing slashes never become empty names.
            string[] paths = path.Split(new char[]{'/'}, StringSplitOptions.RemoveEmptyEntries);

            // iterate through each directory or file (last path - object)
            string checkPath = string.Empty;
            for (int i = 0; i < paths.Length; i++)
            {
                if (wkNodeCache != null)
                {
                    // checkPath grows only when a cache is given, because it is used only as a
                    // cache key.
                    checkPath = checkPath + "/" + paths[i];
                    WorkspaceTreeNode nodeFromCache = wkNodeCache.GetWorkspaceTreeNode(checkPath);
                    if (nodeFromCache != null)
                    {
                        node = nodeFromCache;
                        continue;
                    }
                }

                WorkspaceTreeNode childNode = WorkspaceNodeOperations.GetChild(node, paths[i]);
                if (childNode == null)
                {
                    if (IsOptionEnabled(options, SearchPathOptions.LastControlledNodeOnPath))
                    {
                        // If we get to the last controlled node on the requested path, 
                        // return it since that's the last node in the path.
                        return node;
                    }

                    return null;
                }

                node = childNode;

                if (wkNodeCache != null && node.RevInfo.Type == EnumRevisionType.enDirectory)
                    wkNodeCache.SaveWorkspaceTreeNode(checkPath, node);
            }

            return bReturnOriginalParent ? GetOriginalParentNode(node) : node;
        }

        /// <summary>
        /// Resolves the parent directory of the move rule's source path from the root and asserts
        /// that it exists.
        /// </summary>
        WorkspaceTreeNode GetSrcParentNodeFromTransformerMoveRule(TransformerMoveRule rule)
        {
            WorkspaceTreeNode node = GetNodeForPath(
                WorkspacePath.GetParentDirectory(rule.Path), 
                SearchPathOptions.IsCleanPath | SearchPathOptions.IsCmPath);

            CmAssert.AssertIsNotNull(node,
                "The source parent of the transformer rule has not been found.");

            return node;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly string mPathStrSeparator;
        readonly WorkspaceTransformerRulesFinder mRulesFinder;

        /// <summary>
        /// Not readonly, because UpdateRootNode swaps it.
        /// </summary>
        WorkspaceTreeNode mRootNode;
    }
}
