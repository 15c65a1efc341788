/*
 * Decides whether two configuration tree nodes stand for the same item under the same mount point,
 * and hashes them consistently with that. Nodes with revision info match on item id, and xlink
 * nodes match on GUID. Any other nodes match only as a pair of PrivateConfigurationTreeNode,
 * compared by directory flag, name and parent path.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common.GameUI;
using Codice.Utils;


namespace Codice.Client.Common.GameUI
{
    public class ConfigurationTreeNodeMountItemEqualityComparer : IEqualityComparer<ConfigurationTreeNode>
    {
        public bool Equals(ConfigurationTreeNode x, ConfigurationTreeNode y)
        {
            if (object.ReferenceEquals(x, y))
                return true;

            if (x == null || y == null)
                return false;

            // A null mount on x makes two distinct nodes unequal, even when y's mount is also
            // null.
            if (x.Mount == null)
                return false;

            if (!x.Mount.Equals(y.Mount))
                return false;

            if (x.RevInfo != null)
                return y.RevInfo != null && x.RevInfo.ItemId == y.RevInfo.ItemId;

            if (y.RevInfo != null)
                return false;

            if (x.Xlink != null)
                return y.Xlink != null && x.Xlink.GUID == y.Xlink.GUID;

            return ArePrivateEqual(x as PrivateConfigurationTreeNode, y as PrivateConfigurationTreeNode);
        }

        bool ArePrivateEqual(PrivateConfigurationTreeNode x, PrivateConfigurationTreeNode y)
        {
            if (object.ReferenceEquals(x, y))
                return true;

            if (x == null || y == null)
                return false;

            if (x.IsDirectory != y.IsDirectory)
                return false;

            if (!PathHelper.IsSameName(x.Name, y.Name))
                return false;

            return PathHelper.IsSameCleanPath(x.ParentPath, y.ParentPath);
        }

        public int GetHashCode(ConfigurationTreeNode node)
        {
            if (node.Mount == null)
                return -1;

            // Multiplication binds before XOR, so this computes (33 × the mount id's hash) XOR the
            // item hash. All nodes with a null mount hash to -1.
            return 33 * node.Mount.Id.GetHashCode() ^ GetItemHash(node);
        }

        public int GetItemHash(ConfigurationTreeNode node)
        {
            if (node.RevInfo != null)
                return node.RevInfo.ItemId.GetHashCode();

            if (node.Xlink != null)
                return node.Xlink.GUID.GetHashCode();

            // Nodes with neither revision info nor an xlink are hashed by name through
            // PathHelper's path comparer.
            return PathHelper.GetPathComparer().GetHashCode(node.Name);
        }
    }
}
