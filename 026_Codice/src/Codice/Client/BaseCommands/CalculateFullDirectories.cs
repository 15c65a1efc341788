/*
 * Works out which directories, as item id and mount id pairs, should be marked as fully checked,
 * given an ordered list of configured paths over a configuration tree. Calculate handles the paths
 * in order. For each one, FindNode and FindChild resolve the path to a directory node, and
 * WalkForDirectories collects that node and every directory below it. Each collected entry is then
 * added to a shared set or removed from it, depending on whether the path is checked. Because
 * later paths override earlier ones, the order of the list decides the result.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common.GameUI;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public static class CalculateFullDirectories
    {
        public static List<FullyCheckedDirectory> Calculate(
            ConfigurationTreeNode headTree,
            List<ConfiguredPath> paths,
            bool bIgnoreCase)
        {
            // The comparer decides when two entries are the same, so a directory reached through
            // several overlapping paths is stored once.
            HashSet<FullyCheckedDirectory> directoriesDict = new HashSet<FullyCheckedDirectory> (new FullyCheckedDirectoryComparer());
            foreach (ConfiguredPath path in paths)
            {
                List<FullyCheckedDirectory> directories = GetEntriesForPath(headTree, path.Path, bIgnoreCase);

                foreach (FullyCheckedDirectory directory in directories)
                {
                    // The order of paths matters. With "+/a" then "-/a/b", /a and its
                    // subdirectories are added and then /a/b and its subdirectories are removed.
                    // With the reverse order, /a/b is removed first and then added back.
                    if (path.IsChecked)
                    {
                        directoriesDict.Add(directory);
                        continue;
                    }

                    directoriesDict.Remove(directory);
                }
            }

            // The list follows the set's enumeration order, not the order of the input paths.
            return directoriesDict.ToList<FullyCheckedDirectory>();
        }

        static List<FullyCheckedDirectory> GetEntriesForPath(
            ConfigurationTreeNode headTree,
            string path,
            bool bIgnoreCase)
        {
            ConfigurationTreeNode node = FindNode(headTree, path, bIgnoreCase);
            // A path that doesn't resolve to a directory adds or removes nothing.
            if (node == null)
                return new List<FullyCheckedDirectory>();

            return WalkForDirectories(node);
        }

        static ConfigurationTreeNode FindNode(
            ConfigurationTreeNode root,
            string path,
            bool bIgnoreCase)
        {
            if (root == null || string.IsNullOrEmpty(path))
                return null;

            // The root is returned as is, without the directory check applied to every other path.
            if (path == "/")
                return root;

            // Splitting "/a/b" gives "", "a" and "b", so the loop starts at 1 to skip the empty
            // part before the leading slash. A trailing slash adds a final empty part, which is
            // then looked up as a child name.
            string[] pathParts = path.Split( new char[] { '/' } );
            ConfigurationTreeNode currentNode = root;
            for (int i = 1; i < pathParts.Length; i++)
            {
                if (!currentNode.HasChildren)
                    return null;

                currentNode = FindChild(currentNode, pathParts[i], bIgnoreCase);
                if (currentNode == null)
                    return null;
            }

            // A path that ends on a file resolves to null, not to that node.
            if (!IsDirectory(currentNode))
                return null;

            return currentNode;
        }

        static ConfigurationTreeNode FindChild(
            ConfigurationTreeNode node,
            string name,
            bool bIgnoreCase)
        {
            foreach(ConfigurationTreeNode child in node.Children)
                {
                // Compares names with case ignored when bIgnoreCase is set; the first child whose
                // name matches is returned.
                if (string.Compare(name, child.Name, bIgnoreCase) != 0)
                    continue;

                return child;
            }

            return null;
        }

        static List<FullyCheckedDirectory> WalkForDirectories(
            ConfigurationTreeNode node)
        {
            List<FullyCheckedDirectory> entries = new List<FullyCheckedDirectory>();

            // Depth-first walk using an explicit stack instead of recursion. The starting node is
            // always reported, and only directory children are pushed, so files and everything
            // under them are never visited.
            Stack<ConfigurationTreeNode> nodeStack = new Stack<ConfigurationTreeNode>();
            nodeStack.Push(node);

            while (nodeStack.Count > 0)
            {
                node = nodeStack.Pop();

                FullyCheckedDirectory entry = new FullyCheckedDirectory();
                entry.ItemId = node.RevInfo.ItemId;
                entry.MountId = node.Mount.Id;

                entries.Add(entry);

                if (!node.HasChildren)
                    continue;

                foreach (ConfigurationTreeNode child in node.Children)
                {
                    if (!IsDirectory(child))
                        continue;

                    nodeStack.Push(child);
                }
            }

            return entries;
        }

        static bool IsDirectory(ConfigurationTreeNode node)
        {
            // A node without revision info counts as not a directory.
            return node.RevInfo != null &&
                   node.RevInfo.Type == EnumRevisionType.enDirectory;
        }
    }
}
