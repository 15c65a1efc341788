using System.Collections.Generic;

using Codice.Client.Commands.Tree;
using Codice.LogWrapper;
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Checkin
{
    /// <summary>
    /// Removes unneeded changes both from normal nodes and from moved nodes that don't have
    /// any other kind of change like outgoing moves added, deleted, changed... The idea is to
    /// start from the leaves and go up in the tree removing affected nodes.
    ///
    /// NORMAL: simple case, a changed that doesn't need to be checked it.
    /// MOVED: A Moved that does not have changes inside... but it is still a change. If you
    ///        delete the Moved... you lose the information and it is not notified when checking
    ///        in the information inside that folder... which must be checked.
    /// </summary>
    public static class HeadChangedTreeCleaner
    {
        /// <summary>
        /// First pass is breadth first, dropping unchanged children and stacking every changed
        /// node; popping the stack then visits children before parents, so a parent sees its
        /// children already pruned. Returns null when even the root is not needed.
        /// </summary>
        public static TreeChangedNode CleanHeadChangedTree(TreeChangedNode headChgTree)
        {
            Queue<TreeChangedNode> queue = new Queue<TreeChangedNode>();
            Stack<TreeChangedNode> stack = new Stack<TreeChangedNode>();

            queue.Enqueue(headChgTree);

            while (queue.Count > 0)
            {
                TreeChangedNode chg = queue.Dequeue();

                // Iterates backwards so RemoveChildAt does not shift the indices still to be
                // visited.
                for (int i = chg.ChildrenCount - 1; i >= 0; i--)
                {
                    TreeNode childNode = chg.GetChildAt(i);
                    TreeChangedNode childChg = childNode as TreeChangedNode;

                    // NOTHING TO DO when there are no changes inside a directory
                    // some of them too expensive... an already checked in directory moved for instance
                    if (childChg == null)
                    {
                        chg.RemoveChildAt(i);
                        continue;
                    }

                    queue.Enqueue(childChg);
                }

                stack.Push(chg);
            }

            while (stack.Count > 0)
            {
                TreeChangedNode chg = stack.Pop();

                // NORMAL NODE
                if (IsChangedNeeded(chg))
                    continue;

                // The root has no parent to detach from, so an unneeded root is signalled by
                // returning null.
                if (chg == headChgTree)
                {
                    headChgTree = null;
                    continue;
                }

                chg.Parent.RemoveChild(chg);
            }

            return headChgTree;
        }

        static bool IsChangedNeeded(TreeChangedNode chg)
        {
            // A deleted node under a deleted parent is covered by the parent's delete unless it
            // still holds children.
            if (chg.Deleted)
                return chg.HasChildren || !chg.Parent.Deleted;

            if (!chg.Normal)
                return true;

            // NORMAL
            if (!chg.IsDirectory())
                return chg.CheckedOut;

            if (chg.HasChildren)
                return true;

            // An empty Xlinked directory is kept only when checked out.
            if (chg.Xlinked)
                return chg.CheckedOut;

            return false;
        }
    }
}
