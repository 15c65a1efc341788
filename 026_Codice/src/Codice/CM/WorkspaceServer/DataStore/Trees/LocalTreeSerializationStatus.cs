/*
 * Packs a tree node's optional parts into NodeSerializationStatus flags and lets callers test each
 * flag afterwards. GetStatus sets HasProtection when ItemFSProtection is not -1, HasChildren when
 * the node has children, and Xlinked for xlink nodes. For example, a protected node with children
 * yields HasProtection|HasChildren, so HasFsProtection and HasChildren return true and IsXlink
 * returns false.
 */
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.DataStore.Trees
{
    internal static class LocalTreeSerializationStatus
    {
        internal static NodeSerializationStatus GetStatus(TreeNode node)
        { 
            NodeSerializationStatus status = NodeSerializationStatus.None;
            if (node.ItemFSProtection != -1)
                status |= NodeSerializationStatus.HasProtection;

            if (node.HasChildren)
                status |= NodeSerializationStatus.HasChildren;

            if (XlinkTreeNode.IsXlinkNode(node))
               status |= NodeSerializationStatus.Xlinked;

            return status;
        }

        internal static bool HasFsProtection(NodeSerializationStatus status)
        { 
            return IsFlagEnabled(status, NodeSerializationStatus.HasProtection);
        }

        internal static bool HasChildren(NodeSerializationStatus status)
        { 
            return IsFlagEnabled(status, NodeSerializationStatus.HasChildren);
        }

        internal static bool IsXlink(NodeSerializationStatus status)
        { 
            return IsFlagEnabled(status, NodeSerializationStatus.Xlinked);
        }

        static bool IsFlagEnabled(
            NodeSerializationStatus flags,
            NodeSerializationStatus flag)
        {
            // The check requires every bit of flag to be set, so it also works for flags that span
            // several bits.
            return (flags & flag) == flag;
        }
    }
}
