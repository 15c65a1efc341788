using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.Tree
{
 public static class ChangedNodeBuilder
 {
  /// <summary>
  /// Builds a changed node with status Normal from a workspace node, copying its name, revision,
  /// protection, xlink and transformed mount.
  /// </summary>
  public static TreeChangedNode BuildFromWorkspaceTreeNode(
   WorkspaceTreeNode wkNode)
  {
   TreeChangedNode chTreeNode = new TreeChangedNode(
    wkNode.Name, wkNode.RevInfo,
    TreeNodeStatus.Normal);

   chTreeNode.ItemFSProtection = wkNode.ItemFsProtection;
   chTreeNode.Xlink = XlinkWorkspaceTreeNode.GetXlink(wkNode);

   if (TransformedWorkspaceTreeNode.IsTransformedNode(wkNode))
    chTreeNode.SetAsTransformed(
     TransformedWorkspaceTreeNode.GetTransformedMountId(wkNode));
   return chTreeNode;
  }
 }
}
