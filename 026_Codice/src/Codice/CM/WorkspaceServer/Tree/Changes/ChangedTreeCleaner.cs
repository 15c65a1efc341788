/*
 * Prunes a changed-node tree bottom-up, removing nodes that have no children, are not checked out
 * and are normal, so only paths leading to changes remain; the parentless root is kept.
 */
namespace Codice.CM.WorkspaceServer.Tree.Changes
{
    public class ChangedTreeCleaner
    {
        public void Clean(Codice.Client.Commands.Tree.TreeChangedNode node)
        {
            if (node.HasChildren)
            {
                // Walking in reverse keeps unvisited indices valid when a child removes itself
                // from this node.
                for (int i = node.ChildrenCount-1 ; i >= 0; i--)
                {
                    Clean(node.GetChildAt(i));
                }
            }

            if (IsNodeNeeded(node))
                return;

            if (node.Parent == null)
                return;

            node.Parent.RemoveChild(node);
        }

        protected virtual bool IsNodeNeeded(Codice.Client.Commands.Tree.TreeChangedNode node)
        {
            return node.HasChildren || node.CheckedOut || !node.Normal;
        }
    }
}
