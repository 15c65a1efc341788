/*
 * A node grouping checkable categories. It has its own checked state, header text, and counts of
 * checked and partly checked categories.
 */
using System.Collections.Generic;

namespace PlasticGui
{
    public interface ICheckablePlasticTreeCategoryGroup : IPlasticTreeNode
    {
        void UpdateCheckedState(bool isChecked);

        List<ICheckablePlasticTreeCategory> GetCurrentCategories();

        string GetHeaderText();

        int GetCheckedCategoriesCount();
        int GetPartiallyCheckedCategoriesCount();
    }
}
