/*
 * Finds the nodes of a changed tree that correspond to one repository path or to a set of
 * workspace paths. The paths are first merged into a small trie of name segments (PathTreeNode).
 * GetAlternatives then walks the changed tree breadth-first, following only children whose names
 * appear at the matching trie level, and collects the changed nodes reached at trie leaves.
 * PathCandidate pairs a changed node with its trie position in the queue.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Tree;

namespace Codice.Client.Common
{
    public class TreeChangedNodeFinder
    {
        /// <summary>
        /// Returns the instance held in parent's children that equals node, found by a linear scan;
        /// null when parent is null, has no children or no child matches.
        /// </summary>
        public static TreeChangedNode GetChildByReference(
            TreeChangedNode parent, TreeChangedNode node)
        {
            if (parent == null || !parent.HasChildren)
                return null;

            foreach (TreeChangedNode child in parent.Children)
            {
                if (child.Equals(node))
                    return child;
            }

            return null;
        }

        public static IList<TreeChangedNode> GetAlternativesForCmPath(
            string cmPath, TreeChangedNode root)
        {
            if (root == null || string.IsNullOrEmpty(cmPath))
            {
                // No changeset
                return null;
            }

            if (cmPath == "/")
            {
                // Root cset with no changes
                return new List<TreeChangedNode> { root };
            }

            PathTreeNode pathsTree = new PathTreeNode();
            // For example, "/src/a.cs" splits into "src" and "a.cs", giving the trie root, then
            // src, then a.cs.
            AddCmPath(cmPath, pathsTree);

            return GetAlternatives(pathsTree, root);
        }

        static IList<TreeChangedNode> GetAlternatives(
            PathTreeNode pathsTree, TreeChangedNode chgTree)
        {
            if (pathsTree == null)
                return null;

            List<TreeChangedNode> result = new List<TreeChangedNode>();

            // A trie with no segments, e.g. from a path made only of slashes, matches the changed
            // tree's root itself.
            if (pathsTree.IsLeaf)
            {
                result.Add(chgTree);
                return result;
            }

            Queue<PathCandidate> openPaths = new Queue<PathCandidate>();
            openPaths.Enqueue(new PathCandidate(chgTree, pathsTree));

            // Each dequeued pair may enqueue deeper pairs; the loop ends when no open pair
            // remains.
            while (openPaths.Count > 0)
                ProcessCandidate(openPaths.Dequeue(), result, openPaths);

            return result;
        }

        static void ProcessCandidate(
            PathCandidate candidate,
            List<TreeChangedNode> result,
            Queue<PathCandidate> openPaths)
        {
            if (!candidate.ChgNode.HasChildren)
                return;

            foreach (TreeChangedNode chgChild in candidate.ChgNode.Children)
            {
                PathTreeNode pathChild;
                // Every child is tested on its own, so if two children's names both match one trie
                // entry, both are followed, and several alternatives can come back for one path.
                // Tracing "/src/a.cs": the root's child "src" matches a non-leaf and is enqueued;
                // its child "a.cs" then matches a leaf and is added.
                if (!candidate.PathNode.IsInValidPath(chgChild.Name, out pathChild))
                    continue;

                // A path that is a prefix of another added path gets no result of its own, because
                // its trie node has children and so is not a leaf.
                if (pathChild.IsLeaf)
                {
                    result.Add(chgChild);
                    continue;
                }

                openPaths.Enqueue(new PathCandidate(chgChild, pathChild));
            }
        }

        public static IList<TreeChangedNode> GetAlternativesForWkPaths(
            IList<string> wkPaths,
            string wkBasePath,
            TreeChangedNode root)
        {
            if (root == null || wkPaths == null || wkPaths.Count == 0)
                return null;

            PathTreeNode pathsTree = BuildPathsTree(wkPaths, wkBasePath);

            return GetAlternatives(pathsTree, root);
        }

        static PathTreeNode BuildPathsTree(IList<string> wkPaths, string wkBasePath)
        {
            PathTreeNode tree = new PathTreeNode();
            foreach(string wkPath in wkPaths)
            {
                // Each workspace path is converted to repository form relative to wkBasePath, so
                // paths with common prefixes share trie branches.
                string cmPath = WorkspacePath.ClientToCM(wkPath, wkBasePath);
                AddCmPath(cmPath, tree);
            }

            return tree;
        }

        static void AddCmPath(string cmPath, PathTreeNode tree)
        {
            // RemoveEmptyEntries drops the empty pieces produced by leading, trailing or doubled
            // slashes.
            string[] pathPieces = cmPath.Split(
                new char[]{'/'},
                System.StringSplitOptions.RemoveEmptyEntries
            );

            PathTreeNode currentNode = tree;
            foreach(string pathName in pathPieces)
            {
                // AddChild reuses an existing child, so adding the same path twice leaves the trie
                // unchanged.
                currentNode = currentNode.AddChild(pathName);
            }
        }

        class PathCandidate
        {
            internal PathCandidate(TreeChangedNode chgNode, PathTreeNode pathNode)
            {
                ChgNode = chgNode;
                PathNode = pathNode;
            }

            internal PathTreeNode PathNode;
            internal TreeChangedNode ChgNode;
        }

        class PathTreeNode
        {
            internal PathTreeNode() { }

            internal bool IsLeaf
            {
                get { return mChildren == null || mChildren.Count == 0; }
            }

            internal PathTreeNode AddChild(string name)
            {
                if (mChildren == null)
                {
                    // The comparer from PathHelper decides how segment names are matched, both
                    // here and in IsInValidPath.
                    mChildren = new Dictionary<string, PathTreeNode>(
                        PathHelper.GetPathComparer());
                }

                PathTreeNode child;
                if (!mChildren.TryGetValue(name, out child))
                {
                    child = new PathTreeNode();
                    mChildren.Add(name, child);
                }

                return child;
            }

            internal bool IsInValidPath(string name, out PathTreeNode childPathNode)
            {
                if (mChildren == null)
                {
                    childPathNode = null;
                    return false;
                }

                return mChildren.TryGetValue(name, out childPathNode);
            }

            Dictionary<string, PathTreeNode> mChildren;
        }
    }
}
