/*
 * Builds lookup tables from a head configuration tree lazily, one mount at a time. The constructor
 * only registers the head root as a pending mount. InitializeMountCache walks a pending mount's
 * subtree breadth-first, recording each node's parent and head revision, and queues any nested
 * xlink node as a new pending mount instead of descending into it. Mounts below an unresolved
 * xlink are tracked separately and inherit that xlink from their parent mount. The query methods
 * only see mounts already initialized, so a caller must initialize a mount, after its parent
 * mounts, before asking about nodes inside it.
 */
using System.Collections.Generic;

using Codice.Client.Common.GameUI;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;

namespace Codice.Client.GameUI.Status
{
    /// <summary>
    /// Head changes tree can be very very large. This class
    /// vaults into a dictionary just the information that is needed
    /// to run "Pending Changes" faster
    /// </summary>
    internal class StatusHeadCache
    {
        internal StatusHeadCache(ConfigurationTreeNode headTree)
        {
            mPendingMountToExpand.Add(headTree.Mount.Id, headTree);

            // One comparer serves both node-keyed tables, so GetHeadRevision and GetParent can be
            // called with a local tree node that is a different object from the cached head node.
            ConfigurationTreeNodeMountItemEqualityComparer equalityComparer =
                new ConfigurationTreeNodeMountItemEqualityComparer();

            mHeadParentsCache =
                new Dictionary<ConfigurationTreeNode, ConfigurationTreeNode>(
                    equalityComparer);

            mHeadRevsCache =
                new Dictionary<ConfigurationTreeNode, RevisionInfo>(
                    equalityComparer);
        }

        /// <summary>
        /// A pending mount is expanded once and then dropped from the pending table. A mount that
        /// is not pending inherits an unresolved xlink only if its parent mount is already recorded
        /// as unresolved. For example, if mount A sits under an unresolved xlink X and mount B is a
        /// child of A, initializing B records B with X.
        /// </summary>
        internal void InitializeMountCache(MountPointId mountId)
        {
            ConfigurationTreeNode node;

            if (mPendingMountToExpand.TryGetValue(mountId, out node))
            {
                FillMountCache(node);
                mPendingMountToExpand.Remove(mountId);
                return;
            }

            // The workspace root has no parent mount to inherit an unresolved xlink from.
            if (mountId.IsWorkspaceRoot)
                return;

            ClientXlink xlink;
            if (!mUnresolvedMounts.TryGetValue(mountId.Parent, out xlink))
                return;

            // Assigning through the indexer, not Add, lets the same mount be initialized
            // repeatedly without a duplicate-key exception.
            mUnresolvedMounts[mountId] = xlink;
        }

        internal RevisionInfo GetHeadRevision(
            ConfigurationTreeNode localNode)
        {
            RevisionInfo rev;
            if (mHeadRevsCache.TryGetValue(localNode, out rev))
                return rev;

            return null;
        }

        /// <summary>
        /// Walks cached parents upward, prefixing each parent's name, and stops at a node whose
        /// parent is an xlink or has no parent, so neither the tree root nor the xlink name enters
        /// the path. Example: root → src → a.cs gives cmPath "a.cs", then "src/a.cs", then root has
        /// no parent, so "/src/a.cs" is returned.
        /// </summary>
        internal string GetMountRelativeCmPath(ConfigurationTreeNode localNode)
        {
            string cmPath = localNode.Name;

            ConfigurationTreeNode parent = GetParent(localNode);
            ConfigurationTreeNode parentParent;

            while (parent != null)
            {
                if (parent.IsXlink)
                    return "/" + cmPath;

                parentParent = GetParent(parent);
                if (parentParent == null)
                    return "/" + cmPath;

                cmPath = parent.Name + "/" + cmPath;

                parent = parentParent;
            }

            // Reached only when the node has no cached parent, for instance the root itself or a
            // node in a mount not yet initialized.
            return null;
        }

        internal bool IsUnderUnresolvedXlink(ConfigurationTreeNode node)
        {
            return mUnresolvedMounts.ContainsKey(node.Mount.Id);
        }

        internal ClientXlink GetUnresolvedXlink(ConfigurationTreeNode node)
        {
            ClientXlink xlink;
            if (mUnresolvedMounts.TryGetValue(node.Mount.Id, out xlink))
                return xlink;

            return null;
        }

        ConfigurationTreeNode GetParent(ConfigurationTreeNode node)
        {
            ConfigurationTreeNode parent;
            if (mHeadParentsCache.TryGetValue(node, out parent))
                return parent;

            return null;
        }

        /// <summary>
        /// An unresolved xlink root is recorded with its xlink before the walk. Revisions are
        /// cached even for nested xlink nodes, but their children are left to a later
        /// InitializeMountCache call for their own mount.
        /// </summary>
        void FillMountCache(ConfigurationTreeNode mountRoot)
        {
            if (mountRoot.IsUnresolvedXlink)
                mUnresolvedMounts.Add(mountRoot.Mount.Id, mountRoot.Xlink);

            Queue<ConfigurationTreeNode> nodes = new Queue<ConfigurationTreeNode>();
            nodes.Enqueue(mountRoot);
            while (nodes.Count > 0)
            {
                ConfigurationTreeNode node = nodes.Dequeue();

                if (node.RevInfo != null)
                {
                    mHeadRevsCache[node] = node.RevInfo;
                }

                // Excluding mountRoot matters because an xlinked mount's own root is an xlink
                // node; without the check, its walk would stop before reaching any children.
                if (node.IsXlink && node != mountRoot)
                {
                    mPendingMountToExpand.Add(node.Mount.Id, node);
                    continue;
                }

                if (!node.HasChildren)
                    continue;

                foreach (ConfigurationTreeNode child in node.Children)
                {
                    // Parents are only recorded for nodes reached in the walk, so children of
                    // nested xlinks stay absent until their mount is filled.
                    mHeadParentsCache[child] = node;
                    nodes.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Mounts whose subtree has not been walked yet, keyed by mount id and seeded with the head
        /// root in the constructor.
        /// </summary>
        Dictionary<MountPointId, ConfigurationTreeNode> mPendingMountToExpand = new
            Dictionary<MountPointId, ConfigurationTreeNode>();

        /// <summary>
        /// Mounts under an unresolved xlink, mapped to that xlink. Filled by FillMountCache and by
        /// inheritance in InitializeMountCache.
        /// </summary>
        Dictionary<MountPointId, ClientXlink> mUnresolvedMounts = new
            Dictionary<MountPointId, ClientXlink>();

        Dictionary<ConfigurationTreeNode, ConfigurationTreeNode> mHeadParentsCache;
        Dictionary<ConfigurationTreeNode, RevisionInfo> mHeadRevsCache;
    }
}
