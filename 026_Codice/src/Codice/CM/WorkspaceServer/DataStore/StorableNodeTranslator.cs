/*
 * Converts node names between their stored form and a clean name plus a NodeType. Non-Normal types
 * are stored with a type prefix in front of the name: one of the two xlink constants or
 * "transformed:". GetStorableName adds the prefix and GetCleanName strips it. For example, "foo"
 * of type Transformed is stored as "transformed:foo", which reads back as Transformed with 12
 * characters removed.
 */
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;

namespace Codice.CM.WorkspaceServer.DataStore
{
    public static class StorableNodeTranslator
    {
        /// <summary>
        /// The first matching prefix wins, checked in this order; a name matching none is Normal.
        /// </summary>
        public static NodeType GetNodeTypeFromName(string name)
        {
            if (name.StartsWith(XlinkConstants.READONLY_XLINK))
                return NodeType.ReadonlyXlink;

            if (name.StartsWith(XlinkConstants.WRITABLE_XLINK))
                return NodeType.WritableXlink;

            if (name.StartsWith(TRANSFORMED_PREFFIX))
                return NodeType.Transformed;

            return NodeType.Normal;
        }

        /// <summary>
        /// Does not check that the prefix is present; it removes as many leading characters as the
        /// prefix for the given type is long.
        /// </summary>
        public static string GetCleanName(string name, NodeType type)
        {
            if (type == NodeType.Normal)
                return name;

            string prefix = GetPreffixFromType(type);

            return name.Substring(prefix.Length);
        }

        /// <summary>
        /// Xlink nodes are checked before transformed nodes, and the node's xlink Writable flag
        /// picks between the two xlink types.
        /// </summary>
        public static NodeType GetNodeTypeFromInstanceType(
            WorkspaceTreeNode wkNode)
        {
            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(wkNode))
            {
                ClientXlink xlink = ((XlinkWorkspaceTreeNode)wkNode).Xlink;

                if (xlink.Writable)
                    return NodeType.WritableXlink;

                return NodeType.ReadonlyXlink;
            }

            if (TransformedWorkspaceTreeNode.IsTransformedNode(wkNode))
                return NodeType.Transformed;

            return NodeType.Normal;
        }

        /// <summary>
        /// Unlike the tree-node variant, this one checks the transformed flag before the xlink
        /// flag.
        /// </summary>
        internal static NodeType GetNodeTypeFromNode(TreeChangedNode node)
        {
            if (node.IsTransformed)
                return NodeType.Transformed;

            if (node.Xlinked)
                return node.Xlink.Writable ?
                    NodeType.WritableXlink : NodeType.ReadonlyXlink;

            return NodeType.Normal;
        }

        public static string GetStorableName(string name, NodeType type)
        {
            if (type == NodeType.Normal)
                return name;

            string prefix = GetPreffixFromType(type);

            return prefix + name;
        }

        /// <summary>
        /// Returns null for Normal; both callers return early for Normal before calling this.
        /// </summary>
        static string GetPreffixFromType(NodeType type)
        {
            switch (type)
            {
                case NodeType.ReadonlyXlink:
                    return XlinkConstants.READONLY_XLINK;
                case NodeType.WritableXlink:
                    return XlinkConstants.WRITABLE_XLINK;

                case NodeType.Transformed:
                    return TRANSFORMED_PREFFIX;
                default:
                    return null;
            }
        }

        const string TRANSFORMED_PREFFIX = "transformed:";
    }
}
