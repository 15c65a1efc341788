/*
 * Looks up items in a head tree by untyped item id and cm path, and tests whether an item sits
 * under a folder.
 */
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Checkin
{
    public interface IHeadNodeFinder
    {
        bool ContainsItem(object itemId, string cmPath);

        bool IsItemUnderFolder(object itemId, object folderItemId);

        TreeNode GetItemNode(object itemId, string cmPath);
    }
}
