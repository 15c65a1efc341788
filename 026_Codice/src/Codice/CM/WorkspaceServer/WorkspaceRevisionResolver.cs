/*
 * Resolves an item id and repository to a workspace path. The constructor walks the tree once and
 * indexes every node under a key built from its item id and repository, logging how long that
 * took. GetPath finds the node by the same key and rebuilds its path by climbing the parent links.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Client.Commands.WkTree;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    public class WorkspaceRevisionResolver
    {
        public WorkspaceRevisionResolver(WorkspaceTreeNode root)
        {
            int timeBegin = Environment.TickCount;

            mNodeCache = new Dictionary<string, WorkspaceTreeNode>();
            BrowseAndCacheNodes(root);
            int timeSpent = Environment.TickCount - timeBegin;
            mLog.DebugFormat("Time creating the WorkspaceRevisionResolver {0}ms", timeSpent);
        }

        void BrowseAndCacheNodes(WorkspaceTreeNode root)
        {
            // Nodes sharing a key overwrite each other, so the last one visited wins.
            string key = GetNodeKey(root.RevInfo.ItemId, root.RepSpec);
            mNodeCache[key] = root;

            if (!root.HasChildren)
                return;

            foreach (WorkspaceTreeNode node in root.Children)
                BrowseAndCacheNodes(node);
        }

        public string GetPath(long itemId, RepositorySpec repSpec)
        {
            string key = GetNodeKey(itemId, repSpec);

            WorkspaceTreeNode node;
            if (!mNodeCache.TryGetValue(key, out node))
                return null;

            WorkspaceTreeNode tmpNode = node;
            string path = node.Name;
            // Each step up prepends the parent's name, so nodes wk, src and a.cs yield wk/src/a.cs
            // with the platform separator.
            while (tmpNode.Parent != null)
            {
                tmpNode = tmpNode.Parent;
                path = Path.Combine(tmpNode.Name, path);
            }

            // GetDirectoryName returns null for a root path; the whole path is then used before
            // the node name is joined back on.
            string workspaceRoot = Path.GetDirectoryName(path);

            if (workspaceRoot == null)
                workspaceRoot = path;

            return Path.Combine(workspaceRoot, node.Name);
        }

        string GetNodeKey(long itemId, RepositorySpec repSpec)
        {
            string repId;
            // Each repository spec resolves its server id only once. For example, item 42 in
            // repository code gives 42@code@ followed by the server id.
            if (!mRepSpecsCache.TryGetValue(repSpec, out repId))
            {
                string serverId = ServerLocator.Get().
                    GetServerId(repSpec.Server).
                        ToString();

                repId = string.Format("@{0}@{1}", repSpec.Name, serverId);

                mRepSpecsCache[repSpec] = repId;
            }

            return itemId + repId;
        }

        Dictionary<string, WorkspaceTreeNode> mNodeCache;
        Dictionary<RepositorySpec, string> mRepSpecsCache = new Dictionary<RepositorySpec, string>();

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceTreeResolver");
    }
}
