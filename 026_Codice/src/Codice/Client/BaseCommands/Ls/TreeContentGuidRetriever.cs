/*
 * Finds the GUIDs of the revisions and items in a TreeContent. Init walks the whole tree and
 * collects each node's revision id and item id under the repository its path belongs to. It then
 * asks each repository's server for all of its GUIDs in one call. GetGuid only reads the filled
 * table, so it returns Guid.Empty before Init and for ids it has not seen.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Ls
{
    class TreeContentGuidRetriever
    {
        internal void Init(TreeContent tree, string cmPath)
        {
            mTreeContent = tree;
            AddNode(cmPath, tree.Tree);
            ResolveGuids();
        }

        internal Guid GetGuid(RepositoryInfo repInfo, long objId)
        {
            Dictionary<long, Guid> table;

            if (!mTable.TryGetValue(repInfo, out table))
                return Guid.Empty;

            Guid result;

            if (!table.TryGetValue(objId, out result))
                return Guid.Empty;

            return result;
        }

        void AddNode(string cmPath, TreeNode node)
        {
            Add(cmPath, node);

            if (!node.HasChildren)
                return;

            foreach (TreeNode child in node.Children)
            {
                // Child paths are built from the parent path, so /src and a.cs give a path like
                // /src/a.cs, which the tree content maps to a repository.
                string cmChildPath = PathHelper.GetPathWithSlash(cmPath) + child.Name;
                AddNode(cmChildPath, child);
            }
        }

        void Add(string cmPath, TreeNode node)
        {
            RepositoryInfo repInfo = mTreeContent.GetRepositoryInfo(cmPath);

            // Nodes whose path has no repository, or that carry no revision, are left out, so
            // GetGuid gives Guid.Empty for them.
            if (repInfo == null)
                return;

            if (node.RevInfo == null)
                return;

            Dictionary<long, Guid> infoIds;

            if (mTable.TryGetValue(repInfo, out infoIds))
            {
                AddIds(node, infoIds);
                return;
            }

            infoIds = new Dictionary<long, Guid>();
            AddIds(node, infoIds);
            mTable.Add(repInfo, infoIds);
        }

        void AddIds(TreeNode node, Dictionary<long, Guid> ids)
        {
            // Indexer assignment keeps one key per id, so an id repeated across nodes is asked for
            // only once.
            ids[node.RevInfo.Id] = Guid.Empty;
            ids[node.RevInfo.ItemId] = Guid.Empty;
        }

        void ResolveGuids()
        {
            foreach (RepositoryInfo repInfo in mTable.Keys)
            {
                IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);
                long[] ids = new long[mTable[repInfo].Keys.Count];
                mTable[repInfo].Keys.CopyTo(ids, 0);
                Guid[] guids = itemHandler.GetObjectGuids(repInfo.Id, new LongArray(ids));

                for (int i = 0; i < ids.Length; i++)
                {
                    // Results are matched to ids by position in the array sent to the server.
                    mTable[repInfo][ids[i]] = guids[i];
                }
            }
        }

        TreeContent mTreeContent;
        Dictionary<RepositoryInfo, Dictionary<long, Guid>> mTable = new Dictionary<RepositoryInfo, Dictionary<long, Guid>>();
    }
}
