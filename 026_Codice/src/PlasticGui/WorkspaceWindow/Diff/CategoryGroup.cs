/*
 * Top-level tree node that sorts diffs into ChangeCategory children by change type and has no
 * parent. AddDiff maps each MergeChangeType to a ChangeCategoryType, creates that category on
 * first use, and keeps the list ordered by ChangeCategoryComparer. ApplyFilter passes the filter
 * to each category and, for a non-empty filter, keeps only categories with matches in
 * mFilteredCategories. Every child accessor and the header count read through
 * GetCurrentCategories, so they see the filtered set while a filter is active.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Utils;
using System;
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class CategoryGroup : IDiffCategory, ITreeViewNode, IPlasticTreeNode
    {
        /// <summary>
        /// Returns the internal list itself, not a copy; while a filter is active, that is the
        /// filtered list.
        /// </summary>
        public List<ChangeCategory> Children { get { return GetCurrentCategories(); } }

        public string CategoryName { get { return mCategoryName; } }
        public Type CategoryType { get { return mType; } }

        public enum Type { MergeCategory, RefactorGroup }

        /// <summary>
        /// Keyed by the category type that the MergeChangeType gives, not by the diff's node
        /// status, which a merged and a replaced diff share.
        /// </summary>
        Dictionary<ChangeCategoryType, ChangeCategory> mCategoriesHash;
        /// <summary>
        /// All categories, filtered or not; the ones AddDiff created are kept in the order of
        /// ChangeCategoryComparer.
        /// </summary>
        List<ChangeCategory> mCategories;
        /// <summary>
        /// Null while no filter is active; otherwise it replaces mCategories for every tree
        /// accessor.
        /// </summary>
        List<ChangeCategory> mFilteredCategories;

        readonly string mCategoryName;
        readonly Type mType;

        public CategoryGroup(
            string categoryName,
            Type type)
        {
            mCategoryName = categoryName;
            mType = type;
            mCategoriesHash = new Dictionary<ChangeCategoryType, ChangeCategory>();
            mCategories = new List<ChangeCategory>();

            mFilteredCategories = null;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return GetChildrenCount();
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return null;
        }

        /// <summary>
        /// Builds a new list on each call, so changes to the returned list do not reach the group.
        /// </summary>
        IList<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            List<IPlasticTreeNode> children = new List<IPlasticTreeNode>();
            foreach (ChangeCategory category in GetCurrentCategories())
                children.Add(category);
            return children;
        }

        public ITreeViewNode GetParent()
        {
            return null;
        }

        public int GetChildrenCount()
        {
            return GetCurrentCategories().Count;
        }

        public ITreeViewNode GetChild(int position)
        {
            return GetCurrentCategories()[position];
        }

        /// <summary>
        /// Linear search that returns -1 for a category not currently shown and throws
        /// InvalidCastException for a child that is not a ChangeCategory.
        /// </summary>
        public int GetChildPosition(ITreeViewNode child)
        {
            return GetCurrentCategories().IndexOf((ChangeCategory)child);
        }

        public void AddDiff(DiffViewEntry diffViewEntry, MergeChangeType type)
        {
            ChangeCategory category;
            // Copied and Added map to one type, so both end up in the same category.
            if (!mCategoriesHash.TryGetValue(GetDiffType(type), out category))
            {
                category = new ChangeCategory(this, GetCategoryName(type), GetDiffType(type));
                mCategoriesHash.Add(category.Type, category);
                mCategories.Add(category);
                // The list is resorted after each new category, ordered by ChangeCategoryType
                // value.
                mCategories.Sort(new ChangeCategoryComparer());
            }

            category.AddDiffViewEntry(diffViewEntry);
        }

        /// <summary>
        /// Neither sorts the list nor registers the category in mCategoriesHash, so a later AddDiff
        /// with the same type creates a separate category.
        /// </summary>
        public void AddCategory(ChangeCategory category)
        {
            mCategories.Add(category);
        }

        /// <summary>
        /// Sorts the diffs inside every category, whether filtered out or not; the order of the
        /// categories themselves stays as it is.
        /// </summary>
        public void SortChildren(IComparer<ClientDiffInfo> comparer)
        {
            foreach (ChangeCategory category in mCategories)
            {
                category.SortChildren(comparer);
            }
        }

        public void ApplyFilter(Filter filter, List<string> columnNames)
        {
            // An empty filter also clears each category's own filter before returning.
            if (filter.IsEmpty)
            {
                mFilteredCategories = null;
                foreach (ChangeCategory category in mCategories)
                {
                    ChangeCategory categoryImpl = category;
                    categoryImpl.ApplyFilter(filter, columnNames);
                }
                return;
            }

            mFilteredCategories = new List<ChangeCategory>();
            foreach (ChangeCategory category in mCategories)
            {
                ChangeCategory categoryImpl = category;
                categoryImpl.ApplyFilter(filter, columnNames);

                // Checked after the category has filtered itself, so the count is of its matching
                // diffs; categories with none are hidden.
                if (categoryImpl.GetChildrenCount() > 0)
                    mFilteredCategories.Add(categoryImpl);
            }
        }

        /// <summary>
        /// One visible diff gives the singular header, while three give the plural template with
        /// its {0} filled by 3; a merge group then wraps that result in the MergeDiffCategory text.
        /// </summary>
        public string GetHeaderText()
        {
            int diffsCount = GetDiffsCount();

            string categoryName = diffsCount == 1 ?
                GetCategoryNameSingular() :
                string.Format(GetCategoryNamePlural(), diffsCount);

            if (mType == Type.RefactorGroup)
                return categoryName;

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeDiffCategory, categoryName);
        }

        string GetCategoryNameSingular()
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffCategoryHeaderSingular, mCategoryName);
        }

        string GetCategoryNamePlural()
        {
            // The literal {0} keeps a placeholder in the localized text for GetHeaderText to fill
            // with the count.
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffCategoryHeaderPlural, mCategoryName, "{0}");
        }

        List<ChangeCategory> GetCurrentCategories()
        {
            if (mFilteredCategories != null)
                return mFilteredCategories;

            return mCategories;
        }

        int GetDiffsCount()
        {
            int count = 0;
            foreach (ChangeCategory category in GetCurrentCategories())
            {
                count += category.GetChildrenCount();
            }
            return count;
        }

        /// <summary>
        /// A type not listed here gives an empty name.
        /// </summary>
        string GetCategoryName(MergeChangeType type)
        {
            switch (type)
            {
                case MergeChangeType.Copied:
                case MergeChangeType.Added:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.AddedMergeDiffCategory);
                case MergeChangeType.Deleted:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DeletedMergeDiffCategory);
                case MergeChangeType.Merged:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MergedMergeDiffCategory);
                case MergeChangeType.Moved:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MovedMergeDiffCategory);
                case MergeChangeType.Replaced:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.ReplacedMergeDiffCategory);
            };

            return string.Empty;
        }

        /// <summary>
        /// Replaced and any unlisted type map to Changed.
        /// </summary>
        ChangeCategoryType GetDiffType(MergeChangeType type)
        {
            switch (type)
            {
                case MergeChangeType.Copied:
                case MergeChangeType.Added:
                    return ChangeCategoryType.Added;
                case MergeChangeType.Deleted:
                    return ChangeCategoryType.Deleted;
                case MergeChangeType.Merged:
                    return ChangeCategoryType.Merged;
                case MergeChangeType.Moved:
                    return ChangeCategoryType.Moved;
                case MergeChangeType.Replaced:
                    return ChangeCategoryType.Changed;
            };

            return ChangeCategoryType.Changed;
        }
    }
}
