/*
 * Indexes a tree of changed items first by mount point and then by key, so other code can ask
 * whether an item was changed and where. Build walks the tree once and stores each node that has
 * revision info and is not a move source under its item id. Each xlinked child is also stored
 * under its xlink GUID in the parent's mount. That child's subtree is then indexed under a mount
 * id built from the GUID and the parent mount. Lookups never create mount dictionaries, so unknown
 * mounts or keys give null or false. Found nodes' repository paths are converted to
 * workspace-relative paths that use the platform separator.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;

namespace Codice.Client.GameUI.Explorer
{
    public class TreeChangedNodeCache
    {
        /// <summary>
        /// Instances are created only through Build.
        /// </summary>
        private TreeChangedNodeCache()
        {
        }

        /// <summary>
        /// A null tree produces an empty cache, and every query on it then reports unchanged.
        /// </summary>
        public static TreeChangedNodeCache Build(
            MountPointId mountId,
            TreeChangedNode changedTree)
        {
            TreeChangedNodeCache cache = new TreeChangedNodeCache();

            cache.CacheChangedTree(mountId, changedTree);

            return cache;
        }

        private void CacheChangedTree(
            MountPointId mountId,
            TreeChangedNode changedNode)
        {
            if (changedNode == null)
                return;

            // The mount dictionary is created even when this node ends up not being stored.
            Dictionary<object, TreeChangedNode> mountCache = GetMountCache(
                mountId, true);

            // A moved source node shows the former location of the now moved
            // items, so they are not cached as "changed".
            if (!changedNode.MovedSrc && changedNode.RevInfo != null)
                mountCache[changedNode.RevInfo.ItemId] = changedNode;

            if (!changedNode.HasChildren)
                return;

            foreach (TreeChangedNode changedChild in changedNode.Children)
            {
                // Children under an xlink belong to a derived mount, so their item ids cannot
                // collide with those of the parent mount.
                MountPointId childMountId = GetMountIdForChangedNode(
                    mountId, changedChild);

                // The GUID entry goes into the parent's mount, while the child's own item id is
                // stored under the xlink mount by the recursive call.
                if (changedChild.Xlinked)
                    mountCache[changedChild.Xlink.GUID] = changedChild;

                CacheChangedTree(childMountId, changedChild);
            }
        }

        /// <summary>
        /// Keys are boxed objects compared by value, so an item id must be passed as the same type
        /// as RevInfo.ItemId, or it will not match.
        /// </summary>
        internal bool IsChanged(MountPointId mountId, object itemId)
        {
            return GetChangedNode(mountId, itemId) != null;
        }

        /// <summary>
        /// On success the out path is workspace-relative; on a miss it is null.
        /// </summary>
        internal bool IsChanged(
            MountPointId mountId,
            long itemId,
            out string relativeWkPath)
        {
            TreeChangedNode changedNode = GetChangedNode(mountId, itemId);

            if (changedNode == null)
            {
                relativeWkPath = null;
                return false;
            }

            relativeWkPath = ConvertCmPathInRelativeWkPath(changedNode.GetCmPath());
            return true;
        }

        /// <summary>
        /// Matches names only among the children of a changed parent, using PathHelper.IsSameName.
        /// Move-source children are included, and the first match wins.
        /// </summary>
        internal bool IsNameUsedByChanged(
            string newChildName,
            MountPointId mountId,
            long parentItemId,
            out TreeChangedNode changedChild)
        {
            changedChild = null;

            TreeChangedNode changedParent = GetChangedNode(mountId, parentItemId);

            if (changedParent == null)
                return false;

            if (!changedParent.HasChildren)
                return false;

            foreach (TreeChangedNode childToCheck in changedParent.Children)
            {
                if (!PathHelper.IsSameName(
                        newChildName, childToCheck.Name))
                    continue;

                changedChild = childToCheck;
                return true;
            }

            return false;
        }

        internal string GetRelativeWkPath(TreeChangedNode changed)
        {
            return ConvertCmPathInRelativeWkPath(changed.GetCmPath());
        }

        /// <summary>
        /// Example with backslash as separator: "/src/a.cs" becomes "src\a.cs"; "/" and empty both
        /// become empty. A path without a leading slash only has its separators replaced.
        /// </summary>
        string ConvertCmPathInRelativeWkPath(string cmpath)
        {
            if (string.IsNullOrEmpty(cmpath))
                return string.Empty;

            if (cmpath == "/")
                return string.Empty;

            if (cmpath.StartsWith("/"))
                cmpath = cmpath.Substring(1);

            return cmpath.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Only the build pass asks for creation; lookups pass false.
        /// </summary>
        Dictionary<object, TreeChangedNode> GetMountCache(
            MountPointId mountId, bool bCreateIfNotExist)
        {
            if (mChangedCache.TryGetValue(
                    mountId, out Dictionary<object, TreeChangedNode> mountCache))
                return mountCache;

            if (!bCreateIfNotExist)
                return null;

            mountCache = new Dictionary<object, TreeChangedNode>();
            mChangedCache.Add(mountId, mountCache);
            return mountCache;
        }

        internal TreeChangedNode GetChangedNode(MountPointId mountId, object itemId)
        {
            // pass false here: we dont need to create the cache, and can return null
            // if not exists
            Dictionary<object, TreeChangedNode> mountCache = GetMountCache(
                mountId, false);

            if (mountCache == null)
                return null;

            if (!mountCache.TryGetValue(itemId, out TreeChangedNode changedNode))
                return null;

            return changedNode;
        }

        /// <summary>
        /// Non-xlinked nodes stay in the caller's mount; xlinked ones get a mount id derived from
        /// their GUID and the current mount.
        /// </summary>
        MountPointId GetMountIdForChangedNode(MountPointId mountId, TreeChangedNode node)
        {
            if (!node.Xlinked)
                return mountId;

            return MountPointId.BuildForXlink(node.Xlink.GUID, mountId);
        }

        /// <summary>
        /// Maps a mount id to that mount's dictionary of item-id or GUID keys.
        /// </summary>
        Dictionary<MountPointId, Dictionary<object, TreeChangedNode>> mChangedCache =
            new Dictionary<MountPointId, Dictionary<object, TreeChangedNode>>();
    }
}
