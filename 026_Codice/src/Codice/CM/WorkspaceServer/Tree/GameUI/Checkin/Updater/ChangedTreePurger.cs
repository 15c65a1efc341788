using Codice.Client.Commands.Tree;
using Codice.Client.Common.GameUI.Checkin;
using System.Collections.Generic;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.Checkin.Updater
{
    /// <summary>
    /// Removes nodes that no longer carry a change. Returns true when nothing is left, including
    /// for a null tree.
    /// </summary>
    public static class ChangedTreePurger
    {
        public static bool PurgeTree(
            TreeChangedNode chgTree, IResultFinder resultFinder)
        {
            if (chgTree == null)
                return true;

            Queue<TreeChangedNode> bfsQueue = new Queue<TreeChangedNode>();
            bfsQueue.Enqueue(chgTree);
            Stack<TreeChangedNode> statusStack = new Stack<TreeChangedNode>();

            TreeChangedNode chg;
            while (bfsQueue.Count > 0)
            {
                chg = bfsQueue.Dequeue();
                if (!chg.IsDirectory())
                {
                    if (!IsFileNeeded(chg))
                        chg.Parent.RemoveChild(chg);
                    continue;
                }

                // Directories are stacked in breadth-first order, so popping handles the deepest
                // ones first and a parent sees its children already pruned.
                statusStack.Push(chg);

                if (!chg.HasChildren)
                    continue;

                // if its not the root, its an xlink
                // so the xlink's files are not our concern -> next
                if (chg.Xlinked && chg != chgTree)
                    continue;

                foreach (TreeChangedNode i in chg.Children)
                    bfsQueue.Enqueue(i);
            }

            while (statusStack.Count > 0)
            {
                chg = statusStack.Pop();
                if (IsDirectoryNeeded(chg))
                    continue;

                // if we're here its a directory with no children
                // or without a status
                if (NeedRestoreOriginalRevision(chg, chgTree, resultFinder))
                    resultFinder.UpdateResultRevision(chg.RevInfo.ItemId, chg.RevInfo);

                // the directory shouldn't be considered,
                // so lets remove it
                if (chg == chgTree)
                    // the root is not needed, so the whole tree is empty
                    return true;

                chg.Parent.RemoveChild(chg);
            }

            return false;
        }

        /// <summary>
        /// A moved source whose destination is gone counts as not needed. Other files stay only if
        /// they are changed or checked out.
        /// </summary>
        static bool IsFileNeeded(TreeChangedNode chg)
        {
            if (chg.MovedSrc)
                return !IsLostMovedSrc((TreeMovedNode)chg);

            return !chg.Normal || chg.CheckedOut;
        }

        static bool IsDirectoryNeeded(TreeChangedNode chg)
        {
            if (chg.MovedSrc)
                return !IsLostMovedSrc((TreeMovedNode)chg);

            // a folder with children? its needed
            if (chg.HasChildren) 
                return true;

            // a folder with a change? its needed
            return !chg.Normal;
        }

        static bool IsLostMovedSrc(TreeMovedNode mvSrc)
        {
            return mvSrc.GetDestination() == null;
        }

        static bool NeedRestoreOriginalRevision(
            TreeChangedNode chg, TreeChangedNode root, IResultFinder resultFinder)
        {
            if (chg.Deleted || chg.MovedSrc)
                return false;

            if (!chg.CheckedOut)
                return false;

            if (chg.Xlinked && chg != root)
                return false;

            return !resultFinder.ContainsRevisionForItem(chg.RevInfo.ItemId);
        }
    }
}
