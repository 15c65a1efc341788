/*
 * Sets or removes the TreeNode stored for an item id, and can also record the id of the item's
 * parent.
 */
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Checkin
{
    public interface IHeadNodeFinderUpdater
    {
        void UpdateItem(object itemId, TreeNode node);

        void UpdateItem(
            object parentItemId, object itemId, TreeNode node);

        void RemoveItem(object itemId);
    }
}
