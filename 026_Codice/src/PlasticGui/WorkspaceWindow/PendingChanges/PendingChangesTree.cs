/*
 * Builds the top-level nodes of the pending changes view in one of two shapes: with changelists,
 * one ChangelistNode per changelist in input order holding that list's categories; without, the
 * categories themselves with a null parent. Both shapes go through BuildCategories, which splits
 * the changes and adds at most four categories in a fixed order: changed, deleted, moved, then
 * added. Nodes are built once in the constructor, and GetNodes returns that same list, not a copy.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Changelist;

using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    /// <summary>
    /// The pending changes grouped for the view: one node per change category, or, with
    /// changelists, one node per changelist holding its categories. Empty categories are left out.
    /// </summary>
    public class PendingChangesTree
    {
        public PendingChangesTree(
            string wkPath,
            List<ChangeList> changeLists,
            PendingChangesViewCheckedStateManager checkedStateManager)
        {
            foreach (ChangeList changeList in changeLists)
            {
                // A changelist node is added even when its list has no changes; it then holds no
                // categories.
                ChangelistNode changelistNode = new ChangelistNode(changeList.ChangeListInfo);

                // The node is passed as parent so each category points back to it.
                changelistNode.SetChanges(BuildCategories(
                    changelistNode, wkPath, changeList.Changes, checkedStateManager));

                mNodes.Add(changelistNode);
            }
        }

        public PendingChangesTree(
            string wkPath,
            List<ChangeInfo> changes,
            PendingChangesViewCheckedStateManager checkedStateManager)
        {
            // Null parent: the categories are the roots of the tree.
            mNodes.AddRange(BuildCategories(null, wkPath, changes, checkedStateManager));
        }

        public List<IPendingChangesNode> GetNodes()
        {
            return mNodes;
        }

        static List<IPendingChangesNode> BuildCategories(
            Codice.Utils.ITreeViewNode parent,
            string wkPath,
            List<ChangeInfo> changes,
            PendingChangesViewCheckedStateManager checkedStateManager)
        {
            CategorizedChanges categorized = GetCategorizedChanges.ForChanges(changes);

            List<IPendingChangesNode> result = new List<IPendingChangesNode>();

            // The order of these four calls fixes the order of categories in the result.
            AddCategory(result, parent, wkPath, categorized.Changed,
                PlasticLocalization.Name.ChangedItemsCategory, checkedStateManager);
            AddCategory(result, parent, wkPath, categorized.Deleted,
                PlasticLocalization.Name.DeletedItemsCategory, checkedStateManager);
            AddCategory(result, parent, wkPath, categorized.Moved,
                PlasticLocalization.Name.MovedItemsCategory, checkedStateManager);
            AddCategory(result, parent, wkPath, categorized.Added,
                PlasticLocalization.Name.AddedPrivateItemsCategory, checkedStateManager);

            return result;
        }

        static void AddCategory(
            List<IPendingChangesNode> categories,
            Codice.Utils.ITreeViewNode parent,
            string wkPath,
            List<ChangeInfo> changes,
            PlasticLocalization.Name categoryName,
            PendingChangesViewCheckedStateManager checkedStateManager)
        {
            // An empty list yields no node, so no category header ever counts zero items.
            if (changes.Count == 0)
                return;

            categories.Add(new PendingChangeCategory(
                parent, wkPath, PlasticLocalization.GetString(categoryName),
                changes, checkedStateManager));
        }

        readonly List<IPendingChangesNode> mNodes = new List<IPendingChangesNode>();
    }
}
