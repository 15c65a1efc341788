/*
 * Subclass of TreeNode whose static members pass straight through to TreeNode's protected
 * child-list helpers, so ServerTree and TreeLoader can share, copy or replace another node's
 * children.
 */
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Import
{
    class TreeFastImportNode : TreeNode
    {
        TreeFastImportNode(
            string name,
            RevisionInfo revInfo
        ) : base(name, revInfo)
        {
        }

        internal static void SetChildren(
            TreeNode instance,
            TreeNode node,
            bool bCloneList)
        {
            ProtectedSetChildren(instance, node, bCloneList);
        }

        public static void ReplaceChildByItemId(
            TreeNode instance,
            TreeNode newNode,
            object itemId)
        {
            ProtectedReplaceChildByItemId(instance, newNode, itemId);
        }
    }
}
