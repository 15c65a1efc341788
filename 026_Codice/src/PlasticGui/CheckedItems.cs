/*
 * Computes tri-state check values and checked counts for a tree of leaf nodes, categories and
 * category groups. A leaf holds its own flag. A category derives its state from how many of its
 * changes are checked, and a group derives its state from its categories, with null meaning partly
 * checked. The two count methods walk the same tree, adding category counts directly and recursing
 * into groups.
 */
using System.Collections.Generic;
using Codice.Client.Common.GameUI;

namespace PlasticGui
{
    public static class CheckedItems
    {
        /// <summary>
        /// The three type checks are independent, so a node implementing more than one checkable
        /// interface is updated through each of them.
        /// </summary>
        public static void SetCheckedValue(IPlasticTreeNode node, bool isChecked)
        {
            if (node is ICheckablePlasticTreeNode)
                ((ICheckablePlasticTreeNode)node).UpdateCheckedState(isChecked);

            if (node is ICheckablePlasticTreeCategory)
                ((ICheckablePlasticTreeCategory)node).UpdateCheckedState(isChecked);

            if (node is ICheckablePlasticTreeCategoryGroup)
                ((ICheckablePlasticTreeCategoryGroup)node).UpdateCheckedState(isChecked);
        }

        public static bool? GetIsCheckedValue(IPlasticTreeNode node)
        {
            if (node is ICheckablePlasticTreeNode)
                return ((ICheckablePlasticTreeNode)node).IsChecked();

            if (node is ICheckablePlasticTreeCategory)
                return GetIsCheckedValueForCategory((ICheckablePlasticTreeCategory)node);

            // Anything that is neither a leaf nor a category is cast to a group, so callers must
            // pass only these three kinds; any other node makes the cast throw.
            return GetIsCheckedValueForCategoryGroup((ICheckablePlasticTreeCategoryGroup)node);
        }

        public static bool? GetIsCheckedValueForCategory(ICheckablePlasticTreeCategory category)
        {
            int checkedChangesCount = category.GetCheckedChangesCount();

            if (checkedChangesCount == 0)
                return false;

            // Example: with 5 children, 2 checked changes give null, 0 give false and 5 give true.
            if (checkedChangesCount == category.GetChildrenCount())
                return true;

            return null;
        }

        public static bool? GetIsCheckedValueForCategoryGroup(
            ICheckablePlasticTreeCategoryGroup categoryGroup)
        {
            int checkedCategoriesCount = categoryGroup.GetCheckedCategoriesCount();
            
            if (checkedCategoriesCount == categoryGroup.GetChildrenCount())
                return true;

            int partiallyCheckedCategories = categoryGroup.GetPartiallyCheckedCategoriesCount();
            // False needs no fully checked and no partly checked categories. With 3 categories, 0
            // checked and 1 partial, the result is null.
            if (checkedCategoriesCount == 0 && partiallyCheckedCategories == 0)
                return false;

            return null;
        }

        public static bool GetIsPartiallyCheckedValue(IPlasticTreeNode node)
        {
            return GetIsCheckedValue(node) == null;
        }

        public static int GetCheckedChildNodeCount(IList<IPlasticTreeNode> nodes)
        {
            if (nodes == null)
                return 0;

            int count = 0;

            // Leaf nodes at this level add nothing. Only categories contribute counts, groups are
            // summed recursively, and a null list gives 0.
            foreach (IPlasticTreeNode node in nodes)
            {
                if (node is ICheckablePlasticTreeCategory)
                {
                    count += ((ICheckablePlasticTreeCategory)node).GetCheckedChangesCount();
                    continue;
                }

                if (node is ICheckablePlasticTreeCategoryGroup)
                {
                    count += GetCheckedChildNodeCount(((ICheckablePlasticTreeCategoryGroup)node)
                        .GetChildren());
                    continue;
                }
            }

            return count;
        }

        public static int GetTotalChildNodeCount(IList<IPlasticTreeNode> nodes)
        {
            if (nodes == null)
                return 0;

            int count = 0;

            foreach (IPlasticTreeNode node in nodes)
            {
                if (node is ICheckablePlasticTreeCategory)
                {
                    count += node.GetChildrenCount();
                    continue;
                }

                if (node is ICheckablePlasticTreeCategoryGroup)
                {
                    count += GetTotalChildNodeCount(((ICheckablePlasticTreeCategoryGroup)node)
                        .GetChildren());
                    continue;
                }
            }

            return count;
        }
    }
}
