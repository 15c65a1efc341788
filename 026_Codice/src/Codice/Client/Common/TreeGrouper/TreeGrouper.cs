/*
 * Builds a forest of Node objects from a map of paths to items, splitting each path into segments
 * and merging paths that share leading segments. For example, "a/b" and "a/c" give one root "a"
 * with children "b" and "c".
 */
namespace Codice.Client.Common.TreeGrouper
{
    using System.Collections.Generic;

    public class TreeGrouper
    {
        public TreeGrouper(string pathSeparator)
        {
            mPathSeparator = pathSeparator;
        }

        public List<Node> BuildTree(Dictionary<string, object> items)
        {
            List<Node> rootNodeList = new List<Node>();
            List<string> segments;

            foreach (string itemPath in items.Keys)
            {
                segments = PathSegments.GetPathSegments(
                    itemPath, mPathSeparator);
                AddNode(rootNodeList, segments, items[itemPath]);
            }

            return rootNodeList;
        }

        /// <summary>
        /// Walks down one level per segment, reusing a child with the same name (exact and
        /// case-sensitive) or appending a new one. The item goes into the Tag of the last segment's
        /// node, so an intermediate node keeps a null Tag unless some path ends there. A path with
        /// no segments adds nothing, and its item is dropped.
        /// </summary>
        void AddNode(List<Node> nodeList, List<string> segments, object obj)
        {
            List<Node> tempNodeList = nodeList;

            for (int i = 0; i < segments.Count; i++)
            {
                string currentSegment = segments[i];

                Node currentNode = FindChild(tempNodeList, currentSegment);

                if (currentNode == null)
                {
                    currentNode = new Node(currentSegment);
                    tempNodeList.Add(currentNode);
                }

                tempNodeList = currentNode.Children;

                if (i == segments.Count - 1)
                {
                    currentNode.Tag = obj;
                }
            }
        }

        Node FindChild(List<Node> nodeList, string currentSegment)
        {
            foreach (Node node in nodeList)
            {
                if (node.Name == currentSegment)
                    return node;
            }

            return null;
        }

        string mPathSeparator;
    }
}
