/*
 * Finds a child equal to a given node and appends children to a parent without checks.
 */
namespace Codice.Client.Common
{
    using Codice.Client.Commands.Tree;
    using Codice.CM.Common.Tree;

    public class TreeNodeFinder
    {
        public TreeNodeFinder()
        {
        }

        /// <summary>
        /// Compares with Equals and returns the parent's own child instance, not the argument. A
        /// parent without children gives null.
        /// </summary>
        public TreeNode FindChild(TreeNode parent, TreeNode childToFind)
        {
            if (!parent.HasChildren)
                return null;

            foreach (TreeNode child in parent.Children)
            {
                if (child.Equals(childToFind))
                    return child;
            }

            return null;
        }

        public void AddChild(TreeNode parent, TreeNode child)
        {
            parent.AddChildWithoutChecks(child);
        }

        public void AddChild(TreeChangedNode parent, TreeChangedNode child)
        {
            parent.AddChildWithoutChecks(child);
        }
    }
}
