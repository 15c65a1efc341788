/*
 * Indexes a configuration tree so nodes can be found by mount id plus item id, and keeps a
 * child-to-parent map so paths can be rebuilt upward from any node. Build walks the tree once and
 * fills both maps. The caller's condition filters only the item index, while parent links are
 * recorded for every child visited. The path methods climb parent links. The workspace path stops
 * below the root, and the repository path stops at the nearest xlink node. AddToCache and
 * RemoveFromCache change only the item index, never the parent map.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common.GameUI;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;

using MountPointId = Codice.Client.Commands.Mount.MountPointId;

namespace Codice.Client.GameUI.Explorer
{
    internal class ConfigurationTreeNodeCache
    {
        /// <summary>
        /// The walk fills both the per-mount item index and the parent map; a null condition caches
        /// every node that has revision info.
        /// </summary>
        internal static ConfigurationTreeNodeCache Build(
            ConfigurationTreeNode tree,
            Func<ConfigurationTreeNode, bool> addToCacheCondition)
        {
            ConfigurationTreeNodeCache cache = new ConfigurationTreeNodeCache();
            cache.WalkTreeToCacheNodes(tree, addToCacheCondition);
            return cache;
        }

        internal bool IsAlreadyLoaded(ConfigurationTreeNode node)
        {
            return GetAlreadyLoadedNode(node) != null;
        }

        internal bool IsAlreadyLoaded(
            ConfigurationTreeNode node, out string path)
        {
            // The match is made by mount id and item id, so the cached node can be a different
            // instance from the argument; the path is built from the cached node's ancestors.
            ConfigurationTreeNode alreadyLoadedNode = GetAlreadyLoadedNode(node);

            if (alreadyLoadedNode == null)
            {
                path = null;
                return false;
            }

            path = GetRelativeWkPathForConfigurationNode(alreadyLoadedNode);

            return true;
        }

        /// <summary>
        /// Joins names from the node up to, but excluding, the root. For root R with path
        /// R&gt;A&gt;B&gt;C, node C gives "A/B/C" (with the platform separator), node A gives "A",
        /// and R itself gives an empty string.
        /// </summary>
        internal string GetRelativeWkPathForConfigurationNode(ConfigurationTreeNode node)
        {
            ConfigurationTreeNode parentNode = GetParent(node);

            if (parentNode == null)
                return string.Empty;

            string result = node.Name;

            while (parentNode != null)
            {
                node = parentNode;
                parentNode = GetParent(node);

                if (parentNode == null)
                    break;

                result = node.Name +
                    Path.DirectorySeparatorChar +
                    result;
            }

            return result;
        }

        /// <summary>
        /// Builds a "/"-rooted path that stops below the nearest xlink ancestor or the root. For
        /// R&gt;X&gt;D&gt;F with X an xlink, F gives "/D/F", because the loop breaks on reaching X.
        /// An xlink node itself, or the root, gives "/".
        /// </summary>
        internal string GetMountRelativeCmPath(ConfigurationTreeNode node)
        {
            if (node.Xlink != null)
                return "/";

            ConfigurationTreeNode parentNode = GetParent(node);

            if (parentNode == null)
                return "/";

            string result = "/" + node.Name;

            while (parentNode != null)
            {
                node = parentNode;
                parentNode = GetParent(node);

                if (parentNode == null ||
                    node.Xlink != null)
                    break;

                result = "/"
                    + node.Name + result;
            }

            return result;
        }

        /// <summary>
        /// Parents exist only for nodes reached by the Build walk; the root and nodes added later
        /// through AddToCache have none and give null.
        /// </summary>
        internal ConfigurationTreeNode GetParent(ConfigurationTreeNode node)
        {
            ConfigurationTreeNode parent;

            if (!mParentsCache.TryGetValue(node, out parent))
                return null;

            return parent;
        }

        internal ConfigurationTreeNode GetConfigurationNode(
            MountPointId mountId, long itemId)
        {
            Dictionary<long, ConfigurationTreeNode> mountCache =
                GetMountCache(mountId, false);

            if (mountCache == null)
                return null;

            ConfigurationTreeNode node;

            if (!mountCache.TryGetValue(itemId, out node))
                return null;

            return node;
        }

        /// <summary>
        /// Uses Dictionary.Add, so a node whose item id is already cached under its mount throws,
        /// unlike the Build walk, which overwrites.
        /// </summary>
        internal void AddToCache(ConfigurationTreeNode node)
        {
            if (node == null || node.RevInfo == null)
                return;

            Dictionary<long, ConfigurationTreeNode> mountCache =
                GetMountCache(node.Mount.Id, true);

            mountCache.Add(node.RevInfo.ItemId, node);
        }

        internal void RemoveFromCache(ConfigurationTreeNode node)
        {
            // Nodes without revision info are ignored, matching AddToCache, which never stores
            // them.
            if (node == null || node.RevInfo == null)
                return;

            Dictionary<long, ConfigurationTreeNode> mountCache =
                GetMountCache(node.Mount.Id, false);

            mountCache.Remove(node.RevInfo.ItemId);
        }

        void WalkTreeToCacheNodes(
            ConfigurationTreeNode node,
            Func<ConfigurationTreeNode, bool> matchCondition)
        {
            if (node == null)
                return;

            // The mount map is created even when this node fails the condition, so a mount can end
            // up with an empty map.
            Dictionary<long, ConfigurationTreeNode> mountCache =
                GetMountCache(node.Mount.Id, true);

            // The indexer overwrites, so if two matching nodes share a mount and item id, the last
            // one visited wins.
            if ((matchCondition == null || matchCondition(node)) &&
                node.RevInfo != null)
                mountCache[node.RevInfo.ItemId] = node;

            if (!node.HasChildren)
                return;

            foreach (ConfigurationTreeNode child in node.Children)
            {
                // The parent link is stored before recursing, so it is already present when the
                // child's own subtree is walked; a child reached twice would make Add throw.
                mParentsCache.Add(child, node);
                WalkTreeToCacheNodes(child, matchCondition);
            }
        }

        /// <summary>
        /// With bCreateIfNotExist false a missing mount gives null; with true, an empty map is
        /// created and registered under that mount id.
        /// </summary>
        Dictionary<long, ConfigurationTreeNode> GetMountCache(
            MountPointId mountId,
            bool bCreateIfNotExist)
        {
            Dictionary<long, ConfigurationTreeNode> mountCache;

            if (mConfigurationNodesCache.TryGetValue(mountId, out mountCache))
                return mountCache;

            if (!bCreateIfNotExist)
                return null;

            mountCache = new Dictionary<long, ConfigurationTreeNode>();
            mConfigurationNodesCache.Add(mountId, mountCache);
            return mountCache;
        }

        ConfigurationTreeNode GetAlreadyLoadedNode(ConfigurationTreeNode node)
        {
            if (node == null || node.RevInfo == null)
                return null;

            Dictionary<long, ConfigurationTreeNode> nodeCache =
                GetMountCache(node.Mount.Id, false);

            if (nodeCache == null)
                return null;

            ConfigurationTreeNode result;

            if (!nodeCache.TryGetValue(node.RevInfo.ItemId, out result))
                return null;

            return result;
        }

        /// <summary>
        /// Per-mount index: mount id, then item id, to the cached node.
        /// </summary>
        Dictionary<
            MountPointId, Dictionary<
                long, ConfigurationTreeNode>> mConfigurationNodesCache =
            new Dictionary<
                MountPointId, Dictionary<
                    long, ConfigurationTreeNode>>();

        /// <summary>
        /// Child-to-parent links, filled only by WalkTreeToCacheNodes.
        /// </summary>
        Dictionary<
            ConfigurationTreeNode, ConfigurationTreeNode> mParentsCache =
            new Dictionary<
                ConfigurationTreeNode,
                ConfigurationTreeNode>();
    }
}
