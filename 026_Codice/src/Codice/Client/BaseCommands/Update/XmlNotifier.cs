/*
 * Sends the XML updated-item notices for one update node. An item new to the workspace gets Added.
 * A repository or item-id change gets Deleted for the old revision, then Added for the new one. A
 * revision change alone gets Changed, and the same revision in the same repository gets nothing.
 * FileUpdater calls it before each download.
 */
using Codice.Client.Common;

using Codice.Client.BaseCommands;

namespace Codice.Client.BaseCommands.Update
{
    internal static class XmlNotifier
    {
        internal static void XmlNotifyCreatedAndChangedUpdatedItems(
            MessageManager messageManager, UpdateNode node)
        {
            if (node.WkNode == null)
            {
                messageManager.NotifyXmlUpdatedItemIfNecessary(node.Path,
                    node.TreeNode.RevInfo, UpdatedItem.Type.Added);

                return;
            }

            bool bIsSameRep = node.WkNode.RepSpec.Equals(node.Mount.RepSpec);

            if (node.WkNode.RevInfo.Id == node.TreeNode.RevInfo.Id && bIsSameRep)
                return;

            if (!bIsSameRep || node.WkNode.RevInfo.ItemId != node.TreeNode.RevInfo.ItemId)
            {
                messageManager.NotifyXmlUpdatedItemIfNecessary(node.Path,
                    node.WkNode.RevInfo, UpdatedItem.Type.Deleted);

                messageManager.NotifyXmlUpdatedItemIfNecessary(node.Path,
                    node.TreeNode.RevInfo, UpdatedItem.Type.Added);

                return;
            }

            messageManager.NotifyXmlUpdatedItemIfNecessary(node.Path,
                node.TreeNode.RevInfo, UpdatedItem.Type.Changed);
        }
    }
}
