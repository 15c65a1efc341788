/*
 * Records, per mount, the item ids of nodes in a configuration tree that are loaded in the
 * workspace, and answers membership by mount id and item id. BuildCache walks the tree once from
 * the given node. The walk descends only through nodes that have revision info and are loaded.
 * Contains then only reads the result.
 */
using System.Collections.Generic;

using Codice.Client.Common.GameUI;

using MountPointId = Codice.Client.Commands.Mount.MountPointId;

namespace Codice.Client.GameUI.Explorer
{
    internal class LoadedNodesInWorkspace
    {
        internal static LoadedNodesInWorkspace BuildCache(
            ConfigurationTreeNode node)
        {
            LoadedNodesInWorkspace result = new LoadedNodesInWorkspace();
            result.InitializeCache(node);
            return result;
        }

        /// <summary>
        /// Requires a non-null node; nodes without revision info, or on a mount that was never
        /// recorded, give false.
        /// </summary>
        internal bool Contains(ConfigurationTreeNode node)
        {
            if (node.RevInfo == null)
                return false;

            Dictionary<long, object> mountCache =
                GetMountCache(node.Mount.Id,
                    mLoadedInWorkspaceNodes, false);

            if (mountCache == null)
                return false;

            return mountCache.ContainsKey(node.RevInfo.ItemId);
        }

        /// <summary>
        /// Private, so instances come only from BuildCache.
        /// </summary>
        LoadedNodesInWorkspace()
        {
        }

        void InitializeCache(ConfigurationTreeNode node)
        {
            mLoadedInWorkspaceNodes =
                new Dictionary<MountPointId, Dictionary<long, object>>();

            CacheConfigurationTree(node,
                mLoadedInWorkspaceNodes);
        }

        void CacheConfigurationTree(
            ConfigurationTreeNode node,
            Dictionary<MountPointId,
                Dictionary<long, object>> loadedNodesCache)
        {
            // A node without revision info or not loaded ends the walk for its whole subtree, so a
            // loaded child under an unloaded parent is not recorded.
            if (node.RevInfo == null)
                return;

            if (!node.IsLoaded)
                return;

            Dictionary<long, object> mountCache =
                GetMountCache(node.Mount.Id, loadedNodesCache, true);

            // Values are null, so each mount's map acts as a set. Add throws if the same item id
            // is loaded twice under one mount.
            mountCache.Add(node.RevInfo.ItemId, null);

            if (!node.HasChildren)
                return;

            foreach (ConfigurationTreeNode child in node.Children)
                CacheConfigurationTree(child, loadedNodesCache);
        }

        Dictionary<long, object> GetMountCache(
            MountPointId mountId,
            Dictionary<MountPointId, Dictionary<long, object>> dictionary,
            bool bCreateIfNotExist)
        {
            Dictionary<long, object> mountCache;

            if (dictionary.TryGetValue(mountId, out mountCache))
                return mountCache;

            if (!bCreateIfNotExist)
                return null;

            mountCache = new Dictionary<long, object>();
            dictionary.Add(mountId, mountCache);
            return mountCache;
        }

        Dictionary<MountPointId,
            Dictionary<long, object>> mLoadedInWorkspaceNodes;
    }
}
