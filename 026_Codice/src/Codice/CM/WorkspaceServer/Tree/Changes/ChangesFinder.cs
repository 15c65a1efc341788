/*
 * Finds the node in a given tree that sits at the same position as a change node from another
 * tree. It walks the change's ancestor chain from the root downwards, matching one level at a
 * time. It returns null as soon as any level has no match.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.Tree.Changes
{
    internal static class ChangesFinder
    {
        ///<summary>
        /// returns null if a valid child don't exist 
        ///</summary>
        internal static TreeChangedNode SearchChange(
            TreeChangedNode change,
            TreeChangedNode tree)
        {
            TreeChangedNode parent = tree;

            if (parent == null)
                return null;

            // The stack is filled from the change up to its top ancestor, so the first pop yields
            // the root and later pops go down one level each.
            Stack<TreeChangedNode> stackLvlsNodes = GetLvlsNodes(change);

            TreeChangedNode lvlNode = stackLvlsNodes.Pop();

            //comprueba si el nodo raiz es valido
            if (!parent.Equals(lvlNode))
                return null;

            // Each step searches only the children of the node matched at the previous level, so a
            // node at the right name but under a different parent is never returned.
            while (stackLvlsNodes.Count > 0)
            {
                lvlNode = stackLvlsNodes.Pop();

                parent = TreeChangedNodeFinder.GetChildByReference(
                    parent, lvlNode);

                if (parent == null)
                    return null;
            }

            return parent;
        }

        /// <summary>
        /// For a three-level chain root/a/b given as b, pushes b, a, root in that order.
        /// </summary>
        static Stack<TreeChangedNode> GetLvlsNodes(TreeChangedNode change)
        {
            Stack<TreeChangedNode> stackLvlsNodes = new Stack<TreeChangedNode>();

            for (TreeChangedNode lvlNode = change; lvlNode != null;
                 lvlNode = lvlNode.Parent)
            {
                stackLvlsNodes.Push(lvlNode);
            }

            return stackLvlsNodes;
        }
    }
}
