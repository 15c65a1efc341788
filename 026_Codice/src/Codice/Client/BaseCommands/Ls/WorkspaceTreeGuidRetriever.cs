/*
 * Finds the GUIDs of the revisions and items in a workspace tree. Init collects ids per repository
 * spec across all nodes, then resolves each spec to its repository and fetches every GUID for it
 * in one server call. Negative ids are local and never sent. GetGuid returns Guid.Empty for them,
 * for repositories that do not resolve and for unknown ids.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Ls
{
    class WorkspaceTreeGuidRetriever
    {
        internal void Init(WorkspaceTreeNode root)
        {
            // With a null root nothing is collected, so every later GetGuid returns Guid.Empty.
            if (root == null)
                return;

            AddNode(root);
            ResolveGuids();
        }

        internal Guid GetGuid(RepositorySpec spec, long objId)
        {
            if (IsLocalId(objId))
                return Guid.Empty;

            Dictionary<long, Guid> table;

            if (!mTable.TryGetValue(spec, out table))
                return Guid.Empty;

            Guid result;

            if (!table.TryGetValue(objId, out result))
                return Guid.Empty;

            return result;
        }

        void AddNode(WorkspaceTreeNode node)
        {
            Add(node);

            if (!node.HasChildren)
                return;

            foreach (WorkspaceTreeNode child in node.Children)
            {
                AddNode(child);
            }
        }

        void Add(WorkspaceTreeNode node)
        {
            List<long> objects = null;

            // A list is created for each node's spec even when the node has no revision.
            if (!mObjects.TryGetValue(node.RepSpec, out objects))
            {
                objects = new List<long>();
                mObjects.Add(node.RepSpec, objects);
            }

            AddRevisionInfoIds(node.RevInfo, objects);
        }

        void AddRevisionInfoIds(RevisionInfo revInfo, List<long> list)
        {
            if (revInfo == null)
                return;

            if (!IsLocalId(revInfo.Id))
                list.Add(revInfo.Id);

            if (IsLocalId(revInfo.ItemId))
                return;

            list.Add(revInfo.ItemId);
        }

        void ResolveGuids()
        {
            foreach (RepositorySpec spec in mObjects.Keys)
            {
                // A spec that does not resolve gets no table, so lookups for it return Guid.Empty.
                RepositoryInfo repInfo = new SpecResolver().GetRepInfo(spec);

                if (repInfo == null)
                    continue;

                IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);
                long[] ids = mObjects[spec].ToArray();
                Guid[] guids = itemHandler.GetObjectGuids(repInfo.Id, new LongArray(ids));

                Dictionary<long, Guid> table = new Dictionary<long, Guid>();
                mTable.Add(spec, table);

                for (int i = 0; i < ids.Length; i++)
                {
                    // The list can hold the same id from several nodes; the first GUID returned
                    // for it is kept.
                    if (table.ContainsKey(ids[i]))
                        continue; // duplicate ids, ignore assert

                    table.Add(ids[i], guids[i]);
                }
            }

            // The collected ids are no longer needed once the tables are built.
            mObjects.Clear();
        }

        bool IsLocalId(long id)
        {
            // For example, id -3 is local and skipped, while ids of 0 and above go to the server.
            return id < 0;
        }

        Dictionary<RepositorySpec, List<long>> mObjects = new Dictionary<RepositorySpec, List<long>>();
        Dictionary<RepositorySpec, Dictionary<long, Guid>> mTable = new Dictionary<RepositorySpec, Dictionary<long, Guid>>();
    }
}
