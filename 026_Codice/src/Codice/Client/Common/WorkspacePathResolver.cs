/*
 * Walks a workspace tree or a revision tree once, at construction, and records a path for each
 * item, keyed by repository id and item id. GetPath can then find an item's path from a
 * RevisionInfo. When an item appears more than once, the first path met in depth-first,
 * parent-before-children order is kept. A null root leaves the cache empty, and a null or unknown
 * revision gives null.
 */
using System.IO;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.Common
{
    public class WorkspacePathResolver
    {
        /// <summary>
        /// A trailing separator is ensured only for workspace trees, so the root entry ends with a
        /// separator and children are joined below it with Path.Combine.
        /// </summary>
        public WorkspacePathResolver(WorkspaceTreeNode root, string path)
        {
            if (root == null)
                return;

            path = Platform.GetPath(path);

            if (!PathHelper.EndsWithSeparator(path, Path.DirectorySeparatorChar))
                path = path + Path.DirectorySeparatorChar;

            BrowseAndCachePaths(root, path);
        }

        public WorkspacePathResolver(TreeNode root, string path)
        {
            if (root == null)
                return;

            path = Platform.GetPath(path);

            BrowseAndCachePaths(root, path);
        }

        public string GetPath(RevisionInfo revInfo)
        {
            if (revInfo == null)
                return null;

            string path;
            if (mItemPathCache.TryGetValue(GetItemKey(revInfo), out path))
                return path;

            return null;
        }

        void BrowseAndCachePaths(WorkspaceTreeNode root, string path)
        {
            DoSecuredAdd(root.RevInfo, path);

            if (!root.HasChildren)
                return;

            foreach (WorkspaceTreeNode child in root.Children)
            {
                BrowseAndCachePaths(child, Path.Combine(path, child.Name));
            }
        }

        void BrowseAndCachePaths(TreeNode root, string path)
        {
            DoSecuredAdd(root.RevInfo, path);

            if (!root.HasChildren)
                return;

            foreach (TreeNode child in root.Children)
            {
                BrowseAndCachePaths(child, Path.Combine(path, child.Name));
            }
        }

        void DoSecuredAdd(RevisionInfo revInfo, string path)
        {
            string itemKey = GetItemKey(revInfo);

            if (mItemPathCache.ContainsKey(itemKey))
                return;

            mItemPathCache.Add(itemKey, path);
        }

        /// <summary>
        /// Repository id 3 with item id 17 gives the key "rep:3@item:17", so equal item ids from
        /// different repositories do not collide.
        /// </summary>
        string GetItemKey(RevisionInfo revInfo)
        {
            return string.Format("rep:{0}@item:{1}",
                revInfo.RepId,
                revInfo.ItemId);
        }

        Dictionary<string, string> mItemPathCache =
            new Dictionary<string, string>();
    }
}
