/*
 * Node contract for walking a tree up through its parent and down through its children.
 */
using System.Collections.Generic;

namespace PlasticGui
{
    public interface IPlasticTreeNode
    {
        int GetChildrenCount();
        IPlasticTreeNode GetParent();
        IList<IPlasticTreeNode> GetChildren();
    }
}
