/*
 * Removes from an in-memory tree the nodes whose mounted paths match a set of cloak rules.
 * CloakTree walks the tree breadth-first, removing matching leaves and queuing each directory that
 * still has children. FilterPendingDirs then pops those directories deepest-first and drops child
 * directories that are empty and also match. CloakXlinksWithExceptionRules handles xlink leaves
 * separately when the rules hold exceptions below the tree path. The tree is changed in place, and
 * the same root is returned, or null when a non-root tree ends up empty and matches.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common.Tree;
using Codice.Client.Commands;
using Codice.Client.Commands.Matcher;

namespace Codice.Client.Common.Cloaked
{
    public static class TreeCloaker
    {
        /// <summary>
        /// Paths are matched as mounted paths, built from treeCmPath and mountPath by
        /// GetMoutTreePath. A null tree or an empty rule list returns the input. The repository
        /// root is never removed, even when it ends up empty.
        /// </summary>
        public static TreeNode CloakTree(
            string treeCmPath,
            TreeNode tree,
            string mountPath,
            List<string> cloakedRules)
        {
            if (tree == null ||
                cloakedRules.Count == 0)
                return tree;

            Filter cloakedFilter = BuildFilter(cloakedRules);
            bool bIsTreeCmPathRoot = IsRootDir(treeCmPath);
            string treePath = GetMoutTreePath(treeCmPath, mountPath);

            // A childless tree is matched as a whole against its own path, unless it is the
            // repository root.
            if (!tree.HasChildren)
            {
                if (bIsTreeCmPathRoot)
                    return tree;

                return PathMatcher.Match(cloakedFilter, treePath) ? null : tree;
            }

            Queue<DirInfo> pendingToWalk = new Queue<DirInfo>();
            // The root maps to an empty prefix, so its children become "/name" rather than
            // "//name".
            pendingToWalk.Enqueue(new DirInfo(
                IsRootDir(treePath) ? string.Empty : treePath, tree));

            Stack<DirInfo> pendingDirsToFilter = new Stack<DirInfo>();

            FilterLeafts(cloakedFilter, pendingToWalk, pendingDirsToFilter);

            FilterPendingDirs(cloakedFilter, pendingDirsToFilter);

            // Example: "/src" mounted at "/" whose files all matched is left childless, and it is
            // returned as null only if "/src" itself matches.
            if (tree.HasChildren || bIsTreeCmPathRoot)
                return tree;

            return PathMatcher.Match(cloakedFilter, treePath) ? null : tree;
        }

        /// <summary>
        /// Acts only when the rules contain exceptions under the mounted tree path, because in that
        /// case CloakTree keeps xlink leaves (see IsLeaftCloaked). Otherwise the tree is returned
        /// unchanged.
        /// </summary>
        public static TreeNode CloakXlinksWithExceptionRules(
            string treeCmPath,
            TreeNode tree,
            string mountPath,
            List<string> xlinkPaths,
            List<string> cloakedRules)
        {
            if (tree == null ||
                cloakedRules.Count == 0 ||
                !tree.HasChildren)
                return tree;

            if (xlinkPaths.Count == 0)
                return tree;

            Filter cloakedFilter = BuildFilter(cloakedRules);

            if (!cloakedFilter.ContainsExceptionsUnder(GetMoutTreePath(treeCmPath, mountPath)))
                return tree;

            string newTreeCmPath = GetMoutTreePath(treeCmPath, mountPath);

            Stack<DirInfo> xlinkParentsNodes = new Stack<DirInfo>();

            FilterXlinks(newTreeCmPath, tree, xlinkPaths, cloakedFilter, xlinkParentsNodes);

            FilterPendingDirs(cloakedFilter, xlinkParentsNodes);

            if (tree.HasChildren || IsRootDir(treeCmPath))
                return tree;

            return PathMatcher.Match(cloakedFilter, newTreeCmPath) ? null : tree;
        }

        /// <summary>
        /// Removes each matching xlink path that resolves to a childless node, then queues the
        /// ancestors of any parent this leaves empty. Each xlink path must start with treeCmPath,
        /// because that prefix is cut off by length.
        /// </summary>
        static void FilterXlinks(
            string treeCmPath,
            TreeNode tree,
            List<string> xlinkPaths,
            Filter cloakedFilter,
            Stack<DirInfo> pendingDirsToFilter)
        {
            if (xlinkPaths.Count > 1)
            {
                // Copied before sorting so the caller's list keeps its order; the paths are then
                // processed in reverse of the path sorter's order.
                xlinkPaths = new List<string>(xlinkPaths);
                xlinkPaths.Sort(PathHelper.GetPathSorter());
                xlinkPaths.Reverse();
            }

            // Used as a set, so an ancestor shared by several xlinks is queued only once.
            Dictionary<string, object> cloakedDirs =
                new Dictionary<string, object>();

            char[] separators = new char[] { '/' };

            foreach (string fullXlinkPath in xlinkPaths)
            {
                if (!PathMatcher.Match(cloakedFilter, fullXlinkPath))
                    continue;

                // Example: treeCmPath "/src" and xlink "/src/lib/x" give "/lib/x", which splits
                // into ["lib", "x"].
                string xlinkRelativePath = treeCmPath == "/" ?
                    fullXlinkPath : fullXlinkPath.Substring(treeCmPath.Length);

                string[] xlinkRelativePathLvls =
                    xlinkRelativePath.Split(separators, StringSplitOptions.RemoveEmptyEntries);

                List<DirInfo> xlinkParents = GetXlinkParents(
                    treeCmPath, tree, xlinkRelativePathLvls);

                if (xlinkParents == null)
                    continue;

                TreeNode parentNode = xlinkParents[xlinkParents.Count - 1].Node;
                TreeNode node = parentNode.GetChildByName(
                    xlinkRelativePathLvls[xlinkRelativePathLvls.Length - 1]);

                // A node with children is not an xlink leaf, so it is kept.
                if (node == null || node.HasChildren)
                    continue;

                parentNode.RemoveChild(node);

                if (parentNode.HasChildren)
                    continue;

                // Ancestors are pushed root-first, so FilterPendingDirs pops the deepest one
                // first, and an emptied directory is removed before its parent is examined.
                foreach (DirInfo parent in xlinkParents)
                {
                    if (cloakedDirs.ContainsKey(parent.CmPath))
                        continue;

                    cloakedDirs[parent.CmPath] = null;

                    pendingDirsToFilter.Push(parent);
                }
            }
        }

        /// <summary>
        /// Returns the chain of DirInfo from the tree root down to the xlink's parent, or null when
        /// any name along the way is missing. Example: levels ["lib", "x"] under "/" give entries
        /// for "" and "/lib".
        /// </summary>
        static List<DirInfo> GetXlinkParents(
            string treeCmPath,
            TreeNode tree,
            string[] xlinkRelativePathLvls)
        {
            List<DirInfo> result = new List<DirInfo>();
            result.Add(new DirInfo(treeCmPath == "/" ? string.Empty : treeCmPath, tree));

            string path = treeCmPath == "/" ? string.Empty : treeCmPath;

            TreeNode node = tree;

            // the last one is the node we want to get removed
            for (int i = 0; i < xlinkRelativePathLvls.Length - 1; i++)
            {
                string childName = xlinkRelativePathLvls[i];
                node = node.GetChildByName(childName);

                if (node == null)
                    return null;

                path = path + '/' + childName;
                DirInfo current = new DirInfo(path, node);

                result.Add(current);
            }

            return result;
        }

        /// <summary>
        /// Example: treeCmPath "/src" with mountPath "/xl" gives "/xl/src", and treeCmPath "/"
        /// gives "/xl". A mountPath of "/" leaves treeCmPath as it is.
        /// </summary>
        static string GetMoutTreePath(string treeCmPath, string mountPath)
        {
            if (mountPath == "/")
                return treeCmPath;

            return treeCmPath == "/" ? mountPath : mountPath + treeCmPath;
        }

        static bool IsRootDir(string cmPath)
        {
            return cmPath == "/";
        }

        static void FilterLeafts(
            Filter cloakedFilter,
            Queue<DirInfo> pendingToWalk,
            Stack<DirInfo> pendingToFilter)
        {
            while (pendingToWalk.Count > 0)
            {
                DirInfo info = pendingToWalk.Dequeue();

                // Iterates from the last child down, so RemoveChildAt(i) does not shift the
                // indexes still to be visited.
                for (int i = info.Node.ChildrenCount - 1; i >= 0; i--)
                {
                    TreeNode child = info.Node.GetChild(i);
                    string childPath = info.CmPath + '/' + child.Name;

                    if (child.HasChildren)
                    {
                        pendingToWalk.Enqueue(new DirInfo(childPath, child));
                        continue;
                    }

                    if (!IsLeaftCloaked(childPath, child, cloakedFilter))
                        continue;

                    info.Node.RemoveChildAt(i);
                }

                // Directories emptied here are not queued; their parent finds them empty later in
                // FilterPendingDirs.
                if (!info.Node.HasChildren)
                    continue;

                pendingToFilter.Push(info);
            }
        }

        static bool IsLeaftCloaked(
            string path, TreeNode node, Filter cloakedFilter)
        {
            // Xlinks that contain exceptions under must be managed separately

            if (cloakedFilter.ContainsExceptionsUnder(path) &&
                XlinkTreeNode.IsXlinkNode(node))
            {
                return false;
            }

            return PathMatcher.Match(cloakedFilter, path);
        }

        static void FilterPendingDirs(
            Filter cloakedFilter,
            Stack<DirInfo> pendingToFilter)
        {
            while (pendingToFilter.Count > 0)
            {
                DirInfo info = pendingToFilter.Pop();

                for (int i = info.Node.ChildrenCount - 1; i >= 0; i--)
                {
                    TreeNode child = info.Node.GetChild(i);

                    // Only empty directories are removed in this pass; files are handled by the
                    // leaf pass.
                    if (!child.IsDirectory() || child.HasChildren)
                        continue;

                    string childPath = info.CmPath + '/' + child.Name;

                    if (!PathMatcher.Match(cloakedFilter, childPath))
                        continue;

                    info.Node.RemoveChildAt(i);
                }
            }
        }

        /// <summary>
        /// Matching uses the platform path comparer and case sensitivity, in line with the
        /// CaseInsensitiveMatching option sent to the server.
        /// </summary>
        static Filter BuildFilter(List<string> cloakedRules)
        {
            Filter result = new Filter(
                PathHelper.GetPathComparer(),
                PathHelper.GetPathComparison(),
                PathHelper.IsCaseInsensitiveFs());

            foreach (string rule in cloakedRules)
                result.AddRule(rule);

            return result;
        }

        class DirInfo
        {
            internal DirInfo(string cmPath, TreeNode node)
            {
                mCmPath = cmPath;
                mNode = node;
            }

            internal string CmPath { get { return mCmPath; } }
            internal TreeNode Node { get { return mNode; } }

            TreeNode mNode;
            string mCmPath;
        }
    }
}
