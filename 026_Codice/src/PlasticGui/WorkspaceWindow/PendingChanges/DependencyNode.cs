/*
 * A display tree node that pairs one ChangeInfo with its parent and children through
 * IPlasticTreeNode. DependencyTree creates the root nodes with a null parent and then gives each
 * root its children through SetChildren.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class DependencyNode : IPlasticTreeNode
    {
        public ChangeInfo ChangeInfo { get { return mChangeInfo; } }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return mChildren.Count;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return mParentNode;
        }

        /// <summary>
        /// Copies the children into a new list of the interface type, because
        /// List&lt;DependencyNode&gt; cannot be returned as IList&lt;IPlasticTreeNode&gt;. Editing
        /// the returned list leaves mChildren untouched.
        /// </summary>
        IList<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            List<IPlasticTreeNode> result = new List<IPlasticTreeNode>();

            foreach (IPlasticTreeNode child in mChildren)
                result.Add(child);

            return result;
        }

        internal DependencyNode(ChangeInfo changeInfo, DependencyNode parentNode)
        {
            mChangeInfo = changeInfo;
            mParentNode = parentNode;
        }

        /// <summary>
        /// Keeps the caller's list reference, so later changes to that list show up in this node.
        /// </summary>
        internal void SetChildren(List<DependencyNode> children)
        {
            mChildren = children;
        }

        readonly ChangeInfo mChangeInfo;
        readonly DependencyNode mParentNode;
        /// <summary>
        /// Starts empty, so a node that never gets SetChildren reports zero children.
        /// </summary>
        List<DependencyNode> mChildren = new List<DependencyNode>();
    }
}
