/*
 * Extends the workspace tree node with a client xlink. The static helpers test for or read the
 * xlink from any WorkspaceTreeNode, giving false or null for other node types. Update methods
 * change the xlink, flag the node Changed and mark its ancestors with IncludeChanges, as the base
 * Update methods do. Testing swaps the xlink without flags.
 */
using System;

using Codice.CM.Common;
using Codice.Client.Commands.Xlinks;

namespace Codice.Client.Commands.WkTree
{
    public class XlinkWorkspaceTreeNode : WorkspaceTreeNode
    {
        public ClientXlink Xlink { get { return mXlink; } }

        public XlinkWorkspaceTreeNode(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            FileLocalInfo localInfo,
            string name,
            int itemFsProtection,
            ClientXlink xlink,
            int fileIndex)
            : base(repSpec, revInfo, localInfo, name, itemFsProtection, fileIndex)
        {
            mXlink = xlink;
        }

        public static bool IsXlinkWkNode(WorkspaceTreeNode wkNode)
        {
            return wkNode as XlinkWorkspaceTreeNode != null;
        }

        public static ClientXlink GetXlink(WorkspaceTreeNode wkNode)
        {
            XlinkWorkspaceTreeNode xlinkNode = wkNode as XlinkWorkspaceTreeNode;
            if (xlinkNode == null)
                return null;

            return xlinkNode.mXlink;
        }

        public static class Update
        {
            public static void UpdateXlink(
                XlinkWorkspaceTreeNode node, ClientXlink xlink)
            {
                node.mXlink = xlink;
                node.mChange |= ChangeType.Changed;
                WorkspaceTreeNode.Update.MarkParentsAsIncludeChanges(node.Parent);
            }

            /// <summary>
            /// Sets the changeset id and guid on the node's current xlink instead of assigning a
            /// new one, so the node must already hold an xlink; the node is still flagged Changed.
            /// </summary>
            public static void UpdateXlinkCset(
                XlinkWorkspaceTreeNode node, long csetId, Guid csetGuid)
            {
                node.mXlink.ChangesetId = csetId;
                node.mXlink.ChangesetGuid = csetGuid;
                node.mChange |= ChangeType.Changed;
                WorkspaceTreeNode.Update.MarkParentsAsIncludeChanges(node.Parent);
            }
        }

        public static class Testing
        {
            public static void UpdateXlink(
                XlinkWorkspaceTreeNode node, ClientXlink xlink)
            {
                node.mXlink = xlink;
            }
        }

        ClientXlink mXlink;
    }
}
