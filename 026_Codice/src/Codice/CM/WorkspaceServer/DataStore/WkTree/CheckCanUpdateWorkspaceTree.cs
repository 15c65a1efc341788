/*
 * Decides whether a stored workspace tree file can be updated, checking first that its header
 * version matches the current format and then walking the in-memory tree for changes. CanUpdate
 * runs both checks in that order and hands back the changed nodes the walk finds. The walk accepts
 * only plain content changes on nodes that carry a file index. A rename, a child addition,
 * replacement or deletion, or a file-to-directory type change rejects the update.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands.WkTree;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    public static class CheckCanUpdateWorkspaceTree
    {
        internal static bool CanUpdate(
            WorkspaceInfo wkInfo,
            WorkspaceTreeNode wkTree,
            FileStream file,
            byte[] dataBuffer,
            out List<WorkspaceTreeNode> nodesToUpdate)
        {
            // Left null when the file check fails; only CheckWorkspaceTreeChanges assigns a list.
            nodesToUpdate = null;

            if (!CheckFileValidForUpdate(wkInfo, file, dataBuffer))
                return false;

            return CheckWorkspaceTreeChanges(wkTree, out nodesToUpdate);
        }

        /// <summary>
        /// Walks the changed nodes breadth-first. An unchanged root returns true with an empty
        /// list. Children with ChangeType.None are skipped together with their subtrees, and every
        /// other child must pass ContainsOnlyAllowedChanges. Nodes flagged Changed are collected;
        /// an xlink node, a transformed node or a node without a file index returns false.
        /// </summary>
        public static bool CheckWorkspaceTreeChanges(
            WorkspaceTreeNode wkTree, out List<WorkspaceTreeNode> result)
        {
            result = new List<WorkspaceTreeNode>();

            if (wkTree.Change == WorkspaceTreeNode.ChangeType.None)
                return true;

            if (!ContainsOnlyAllowedChanges(wkTree))
                return false;

            Queue<WorkspaceTreeNode> currents = new Queue<WorkspaceTreeNode>();
            currents.Enqueue(wkTree);

            while (currents.Count > 0)
            {
                WorkspaceTreeNode node = currents.Dequeue();

                if (ContainsType(node.Change, WorkspaceTreeNode.ChangeType.Changed))
                {
                    if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node) ||
                        TransformedWorkspaceTreeNode.IsTransformedNode(node))
                    {
                        return false;
                    }

                    if (node.FileIndex == WorkspaceTreeNode.NO_FILE_INDEX)
                        return false;

                    result.Add(node);
                }

                if (!node.HasChildren)
                    continue;

                foreach(WorkspaceTreeNode child in node.Children)
                {
                    if (child.Change == WorkspaceTreeNode.ChangeType.None)
                        continue;

                    if (!ContainsOnlyAllowedChanges(child))
                        return false;

                    currents.Enqueue(child);
                }
            }

            return true;
        }

        static bool ContainsOnlyAllowedChanges(WorkspaceTreeNode node)
        {
            if (ContainsType(node.Change, WorkspaceTreeNode.ChangeType.Renamed))
                return false;

            if (ContainsType(node.Change, WorkspaceTreeNode.ChangeType.AddChild))
                return false;

            if (ContainsType(node.Change, WorkspaceTreeNode.ChangeType.ReplaceChild))
                return false;

            if (ContainsType(node.Change, WorkspaceTreeNode.ChangeType.DeleteChild))
                return false;

            if (ContainsType(node.Change, WorkspaceTreeNode.ChangeType.FileToDirTypeChange))
                return false;

            return true;
        }

        static bool CheckFileValidForUpdate(
            WorkspaceInfo wkInfo, FileStream file, byte[] dataBuffer)
        {
            if (file == null)
                return false;

            // dataBuffer must hold at least Headers.SIZE bytes, and the read moves the file
            // position past the header.
            if (file.Length < WriteWorkspaceTree.Headers.SIZE)
            {
                return false;
            }

            int bytesRead = file.Read(dataBuffer, 0, WriteWorkspaceTree.Headers.SIZE);

            if (bytesRead < WriteWorkspaceTree.Headers.SIZE)
            {
                return false;
            }

            byte version;

            unsafe
            {
                fixed (byte* pData = dataBuffer)
                {
                    // The version byte comes right after the TREE_HEADER_SIZE bytes of tree
                    // header.
                    version = *(pData + WriteWorkspaceTree.TREE_HEADER_SIZE);

                    WorkspaceTreeDataStore.CheckIsValidVersion(wkInfo, version);
                }
            }

            // Only a file in exactly the current VERSION passes; any other version gives false.
            return version == WriteWorkspaceTree.VERSION;
        }

        static bool ContainsType(
            WorkspaceTreeNode.ChangeType types,
            WorkspaceTreeNode.ChangeType type)
        {
            // True only when every bit of type is set in types, so a change of Changed|Renamed
            // counts as containing Renamed.
            return (types & type) == type;
        }
    }
}
