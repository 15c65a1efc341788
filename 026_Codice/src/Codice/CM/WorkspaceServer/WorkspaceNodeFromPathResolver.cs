/*
 * Maps workspace paths to tree nodes. The constructor walks the whole tree once and caches every
 * node under its full path. GetWkTreeNode then looks a path up and returns a clone made for the
 * requested path. Cache keys take the spelling of matching entries in the given path list. On a
 * case-insensitive file system, a lookup that misses exactly falls back to comparing every cached
 * key in turn.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;

namespace Codice.CM.WorkspaceServer
{
    internal class WorkspaceNodeFromPathResolver
    {
        internal WorkspaceNodeFromPathResolver(
            WorkspaceTreeNode root,
            string path,
            string[] paths)
        {
            mBasePath = path;
            mCache = new Dictionary<string, WorkspaceTreeNode>();
            List<string> existingPaths = new List<string>(paths);
            // BinarySearch in BrowseAndCachePaths needs the list sorted with this same comparer,
            // or its results are undefined.
            existingPaths.Sort(PathHelper.GetPathMatchSorter());

            BrowseAndCachePaths(root, path, existingPaths);
        }

        internal WorkspaceTreeNode GetWkTreeNode(string path)
        {
            WorkspaceTreeNode nodeToClone = GetNodeFromPath(path);
            if (nodeToClone == null)
                return null;

            // A clone of the cached node is returned, built with the requested path.
            return WorkspaceNodeCloner.CloneNode(nodeToClone, path);
        }

        void BrowseAndCachePaths(
            WorkspaceTreeNode root,
            string path,
            List<string> existingPaths)
        {
            // When the path matches an entry of the sorted list, that entry's spelling becomes the
            // cache key, so later exact lookups with the caller's paths hit the dictionary
            // directly.
            int index = existingPaths.BinarySearch(path, PathHelper.GetPathMatchSorter());

            if (index >= 0)
                path = existingPaths[index];

            // A path reached twice overwrites its entry, so the last node visited wins.
            mCache[path] = root;

            if (!root.HasChildren)
                return;

            foreach (WorkspaceTreeNode node in root.Children)
            {
                BrowseAndCachePaths(
                    node,
                    Path.Combine(path, node.Name),
                    existingPaths);
            }
        }

        WorkspaceTreeNode GetNodeFromPath(string path)
        {
            // A path not contained on the base path yields null.
            if (!PathHelper.IsContainedOn(path, mBasePath))
                return null;

            WorkspaceTreeNode node;
            if (mCache.TryGetValue(path, out node))
                return node;

            if (PathHelper.IsCaseInsensitiveFs())
            {
                foreach(KeyValuePair<string, WorkspaceTreeNode> item in mCache)
                {
                    if (!PathHelper.IsSamePath(item.Key, path))
                        continue;

                    return item.Value;
                }
            }

            return null;
        }

        Dictionary<string, WorkspaceTreeNode> mCache;
        string mBasePath;
    }
}
