using System;
using System.Collections.Generic;

using Codice.LogWrapper;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Configuration;

using Codice.Client.Common.GameUI;

namespace Codice.Client.GameUI.Explorer
{
    // This class decides if enabling or disabling the visual update flag after the
    // re-configuration process.
    // The idea is that if only new items are loaded, it's entirely safe to enable the
    // visual update flag, because the loaded items do not affect the currently
    // synchronized ones.
    // If only new items are loaded and the full visual update mode was not enabled,
    // the main window will not be refreshed and the changes won't be visible until the
    // user presses the refresh button. The new loaded items won't be visible because they
    // did not exist when the main window was filled.
    // In order to decide if the new items were fully checked in the tree before
    // re-configuring the workspace, the tree is iterated again searching for checked items
    // and the cache of fully checked directories is used.
    // Uncheching items disables the full update flag only if needed (if there are
    // checked items at the configuration content).
    public static class UpdateFullUpdateFlagAfterConfiguration
    {
        /// <summary>
        /// Enable marks the flag that lets a refresh skip reloading everything. Disable forces a
        /// full reload. DontTouch leaves the stored state as it is.
        /// </summary>
        public enum Action
        {
            Enable,
            Disable,
            DontTouch
        }

        public static void Update(
            WorkspaceInfo wkInfo,
            ConfigurationTreeNode tree,
            List<ConfigurationTreeNode> notLoadedNodesCheckedByDefault)
        {
            // The decision is kept in Calculate so it can be tested apart from the flag storage.
            switch(Calculate(tree, wkInfo.ClientPath, notLoadedNodesCheckedByDefault))
            {
                case Action.Disable:

                    FullUpdateFlagStorage.Disable(wkInfo);
                    break;

                case Action.Enable:

                    FullUpdateFlagStorage.Enable(wkInfo);
                    break;

                default:

                    mLog.InfoFormat("The full update for workspace '{0}' was not modified.", wkInfo.ClientPath);
                    break;
            }
        }

        //Tricky: For some reason, a nunit test can't call FullUpdateFlagStorage.Enable,
        //so we can't use the full pipeline here.
        public static Action Calculate(
            ConfigurationTreeNode tree,
            string wkPath,
            List<ConfigurationTreeNode> notLoadedNodesCheckedByDefault)
        {
            if (tree == null)
                return Action.DontTouch;

            ConfigurationTreeNodeCache notLoadedNodesCheckedByDefaultCache =
                BuildCache(notLoadedNodesCheckedByDefault);

            // Holds the tree nodes that exist on the server. The walk ignores any node outside
            // this set, together with its subtree.
            ConfigurationTreeNodeCache newLoadedNodesCache = ConfigurationTreeNodeCache.Build(
                tree, (ConfigurationTreeNode node) => node.IsLoadedOnServer);

            // Holds the nodes that stay checked. The walk descends only through these nodes.
            ConfigurationTreeNodeCache involvedRemainNodesCache = ConfigurationTreeNodeCache.Build(
                tree, (ConfigurationTreeNode node) => node.IsChecked);

            Stack<ConfigurationTreeNode> nodesToBeChecked =
                new Stack<ConfigurationTreeNode>();

            nodesToBeChecked.Push(tree);

            // Starts as Enable and can only be weakened to DontTouch or returned as Disable. An
            // empty walk therefore enables the flag.
            Action action = Action.Enable;

            while (nodesToBeChecked.Count > 0)
            {
                ConfigurationTreeNode node = nodesToBeChecked.Pop();

                if (!CacheContainsNode(newLoadedNodesCache, node))
                    continue;

                if (CacheContainsNode(involvedRemainNodesCache, node))
                {
                    AddChildrenToStack(node, nodesToBeChecked);
                    continue;
                }

                // An unchecked node reaching this point is being unloaded. Unloading an item that
                // is loaded now always forces a full update.
                if (node.IsLoaded)
                {
                    mLog.InfoFormat(
                        "The item '{0}' in workspace '{1}' will be unloaded which disables the full update mode.",
                        node.Name,
                        wkPath);

                    return Action.Disable;
                }

                // An unchecked node that was never loaded and was not auto-checked has no effect
                // on the current view. It still blocks Enable, because it is new content the user
                // left out.
                if (!CacheContainsNode(notLoadedNodesCheckedByDefaultCache, node))
                {
                    action = Action.DontTouch;
                    continue;
                }

                mLog.InfoFormat(
                    "The item '{0}' was checked by default in workspace '{1}' will be unloaded which disables the full update mode.",
                    node.Name,
                    wkPath);

                return Action.Disable;
            }

            return action;
        }

        static ConfigurationTreeNodeCache BuildCache(List<ConfigurationTreeNode> nodes)
        {
            ConfigurationTreeNodeCache result = new ConfigurationTreeNodeCache();
            if (nodes == null)
                return result;

            foreach (ConfigurationTreeNode node in nodes)
                result.AddToCache(node);

            return result;
        }

        static bool CacheContainsNode(
            ConfigurationTreeNodeCache cache,
            ConfigurationTreeNode node)
        {
            // Nodes without revision info are treated as absent from every cache. Mount is assumed
            // non-null whenever RevInfo exists.
            if (node.RevInfo == null)
                return false;

            return cache.GetConfigurationNode(
                node.Mount.Id, node.RevInfo.ItemId) != null;
        }

        static void AddChildrenToStack(
            ConfigurationTreeNode node,
            Stack<ConfigurationTreeNode> nodes)
        {
            if (!node.HasChildren)
                return;

            foreach(ConfigurationTreeNode child in node.Children)
                nodes.Push(child);
        }

        static readonly ILog mLog = LogManager.GetLogger("gluon");
    }
}
