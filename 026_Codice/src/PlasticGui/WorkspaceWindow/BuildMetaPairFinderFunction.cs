/*
 * Creates delegates that find the partner of an item: for a path without the .meta suffix the
 * partner is the same path with .meta added, and for a .meta path it is the path without it.
 * ForTable searches a whole list, ForTree only the node's siblings, and both compare names with
 * exact, case-sensitive string equality.
 */
using System;
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow
{
    public class BuildMetaPairFinderFunction
    {
        public static Func<IEnumerable<T>, T, T> ForTable<T>(
            Func<T, string> getNodeNameFunc) where T : class
        {
            return delegate(IEnumerable<T> nodes, T node) {
                string nodeNameToVerify = getNodeNameFunc(node);
                if (string.IsNullOrEmpty(nodeNameToVerify))
                    return null;

                nodeNameToVerify = GetNodeNameToFind(nodeNameToVerify);

                foreach (T item in nodes)
                {
                    if (nodeNameToVerify == getNodeNameFunc(item))
                        return item;
                }

                return null;
            };
        }

        public static Func<IPlasticTreeNode, IPlasticTreeNode> ForTree(
            Func<IPlasticTreeNode, string> getNodeNameFunc)
        {
            return delegate(IPlasticTreeNode node) {
                // A root node has no siblings to search, so it has no pair.
                if (node.GetParent() == null)
                    return null;

                string nodeNameToVerify = getNodeNameFunc(node);

                if (string.IsNullOrEmpty(nodeNameToVerify))
                    return null;

                nodeNameToVerify = GetNodeNameToFind(nodeNameToVerify);

                foreach (IPlasticTreeNode item in node.GetParent().GetChildren())
                {
                    if (nodeNameToVerify == getNodeNameFunc(item))
                        return item;
                }

                return null;
            };
        }

        /// <summary>
        /// Example: "a/b.png" becomes "a/b.png.meta", and "a/b.png.meta" becomes "a/b.png"; the
        /// suffix check is case-sensitive, so a name ending in ".META" gets ".meta" appended.
        /// </summary>
        static string GetNodeNameToFind(string nodeName)
        {
            if (!nodeName.EndsWith(META))
                nodeName += META;
            else
                nodeName = nodeName.Substring(
                    0, nodeName.Length - META.Length);

            return nodeName;
        }

        const string META = ".meta";
    }
}
