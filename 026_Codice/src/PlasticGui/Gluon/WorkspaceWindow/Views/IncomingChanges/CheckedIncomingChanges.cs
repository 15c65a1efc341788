/*
 * Reads the check state of the incoming-changes tree. Both methods treat a null tree as empty and
 * cast each change to ICheckablePlasticTreeNode to read its check box.
 */
using System.Collections.Generic;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public static class CheckedIncomingChanges
    {
        /// <summary>
        /// Returns the checked changes of every category, in tree order; the result is a new list
        /// and is empty when the tree is null.
        /// </summary>
        public static List<IncomingChangeInfo> Get(IncomingChangesTree tree)
        {
            List<IncomingChangeInfo>  result = new List<IncomingChangeInfo>();

            if (tree == null)
                return result;

            foreach (IncomingChangeCategory category in tree.GetNodes())
            {
                foreach (IncomingChangeInfo changeInfo in category.GetChanges())
                {
                    if (!((ICheckablePlasticTreeNode)changeInfo).IsChecked())
                        continue;

                    result.Add(changeInfo);
                }
            }

            return result;
        }

        /// <summary>
        /// Only checked changes inside conflicted categories count, and the search stops at the
        /// first one found.
        /// </summary>
        public static bool HasConflicts(IncomingChangesTree tree)
        {
            if (tree == null)
                return false;

            foreach (IncomingChangeCategory category in tree.GetNodes())
            {
                if (category.CategoryType != IncomingChangeCategory.Type.Conflicted)
                    continue;

                // Unchecked conflicts are ignored, so a tree whose conflicts are all unchecked
                // returns false.
                foreach (IncomingChangeInfo changeInfo in category.GetChanges())
                {
                    if (((ICheckablePlasticTreeNode)changeInfo).IsChecked())
                        return true;
                }
            }

            return false;
        }
    }
}
