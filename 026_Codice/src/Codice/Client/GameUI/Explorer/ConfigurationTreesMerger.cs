/*
 * Merges the server head configuration tree into the local tree in place and returns the local
 * root. Every head node is first marked as loaded on the server. Then each level pairs head
 * children with local children that have the same ItemId and an equivalent clean name. Unmatched
 * head children are attached to the local node. Matched pairs are merged recursively, and an
 * unresolved xlink on the head side replaces the local child with a copy that carries that xlink.
 */
using System.Collections.Generic;

using Codice.Client.Common.GameUI;
using Codice.Client.Common;

namespace Codice.Client.GameUI.Explorer
{
    public static class ConfigurationTreesMerger
    {
        public static ConfigurationTreeNode CombineTrees(
            ConfigurationTreeNode localTree,
            ConfigurationTreeNode headTree)
        {
            // All head nodes are marked first, so any head child attached below arrives already
            // marked; local nodes are marked only at the root and when matched.
            SetHeadTreeAsLoadedOnServer(headTree);

            localTree.SetAsLoadedOnServer();
            if (!headTree.HasChildren)
                return localTree;

            // Built once from the local children present before the loop, so head children
            // attached during the loop are never matched. It is null when the local node has no
            // children, and then every head child is attached.
            Dictionary<object, ConfigurationTreeNode> cache =
                BuildChildrenCache(localTree);

            ConfigurationTreeNode localChild;
            foreach (ConfigurationTreeNode headChild in headTree.Children)
            {
                if (cache == null)
                {
                    localTree.AddChild(headChild);
                    continue;
                }

                // A match needs both the same ItemId and an equivalent clean name; otherwise the
                // head child is added beside the local one, so a renamed item yields both nodes.
                if (!cache.TryGetValue(
                        headChild.ItemId, out localChild))
                {
                    localTree.AddChild(headChild);
                    continue;
                }

                if (!IsSameName(
                        localChild.Name, headChild.Name))
                {
                    localTree.AddChild(headChild);
                    continue;
                }

                localChild.SetAsLoadedOnServer();

                // The local child is replaced by a copy that carries the head's unresolved xlink.
                // The copy is appended last, and localChild is moved to it so the recursive call
                // below merges into the node that stays in the tree.
                if (headChild.IsUnresolvedXlink)
                {
                    SetUnresolvedXlinkChild(
                        headChild.Xlink, localChild, localTree);

                    foreach (ConfigurationTreeNode child in localTree.Children)
                        localChild = child;
                }

                if (!headChild.HasChildren)
                    continue;

                CombineTrees(localChild, headChild);
            }

            return localTree;
        }

        /// <summary>
        /// The copy keeps the local child's name, revision, mount, local info and protection, takes
        /// the head's xlink, and passes true as the last argument; the local child's children are
        /// then re-attached to the copy.
        /// </summary>
        static void SetUnresolvedXlinkChild(
            Commands.Xlinks.ClientXlink unresolvedHeadXlink,
            ConfigurationTreeNode localChild,
            ConfigurationTreeNode localTree)
        {
            localTree.Children.Remove(localChild);

            ConfigurationTreeNode newNode = new ConfigurationTreeNode(
                localChild.Name,
                localChild.RevInfo,
                localChild.Mount,
                localChild.LocalInfo,
                unresolvedHeadXlink,
                localChild.ItemFsProtection,
                true);

            localTree.Children.Add(newNode);

            if (!localChild.HasChildren)
                return;

            foreach (ConfigurationTreeNode grandChild in localChild.Children)
                newNode.AddChild(grandChild);
        }

        static Dictionary<object, ConfigurationTreeNode> BuildChildrenCache(
            ConfigurationTreeNode tree)
        {
            // A local child list with two equal ItemIds makes Add throw.
            if (!tree.HasChildren)
                return null;

            Dictionary<object, ConfigurationTreeNode> cache =
                new Dictionary<object, ConfigurationTreeNode>();

            foreach (ConfigurationTreeNode child in tree.Children)
                cache.Add(child.ItemId, child);

            return cache;
        }

        static void SetHeadTreeAsLoadedOnServer(ConfigurationTreeNode tree)
        {
            // Breadth-first with a queue, so the whole head tree is marked without recursion.
            Queue<ConfigurationTreeNode> nodes = new Queue<ConfigurationTreeNode>();
            nodes.Enqueue(tree);

            while (nodes.Count > 0)
            {
                ConfigurationTreeNode node = nodes.Dequeue();
                node.SetAsLoadedOnServer();

                if (!node.HasChildren)
                    continue;

                foreach (ConfigurationTreeNode child in node.Children)
                    nodes.Enqueue(child);
            }
        }

        static bool IsSameName(
            string localName,
            string headName)
        {
            return PathHelper.IsSameCleanPath(localName, headName);
        }
    }
}
