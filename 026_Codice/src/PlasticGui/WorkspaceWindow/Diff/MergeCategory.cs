/*
 * Holds the categories of a merge diff tree and serves them as tree children. A category is
 * created the first time AddDiff sees its type, and the list is kept sorted. Every child accessor
 * reads through GetCurrentCategories. That returns the subset built by ApplyFilter while a
 * non-empty filter is active, and the full sorted list otherwise. Header texts count diffs or
 * categories over that same visible set.
 */
using System.Collections.Generic;

using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;
using PlasticGui.WorkspaceWindow.QueryViews.Labels;

namespace PlasticGui.WorkspaceWindow.Diff
{
    /// <summary>
    /// Top-level node of a merge diff tree; groups differences into child categories keyed by merge
    /// type, with an optional filtered view over them.
    /// </summary>
    public class MergeCategory : IDiffCategory, Codice.Utils.ITreeViewNode, IPlasticTreeNode
    {
        /// <summary>
        /// Returns the visible categories: the filtered subset while a non-empty filter is active,
        /// otherwise all of them in sorted order.
        /// </summary>
        public List<ChangeCategory> Children
        {
            get { return GetCurrentCategories(); }
        }

        public string CategoryName
        {
            get { return mCategoryName; }
        }

        public MergeCategory(string categoryName)
        {
            mCategoryName = categoryName;

            mCategoriesHash = new Dictionary<ChangeCategoryType, ChangeCategory>();
            mCategories = new List<ChangeCategory>();
            mFilteredCategories = null;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return GetChildrenCount();
        }

        /// <summary>
        /// Null in both tree interfaces, because this node is the root.
        /// </summary>
        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return null;
        }

        /// <summary>
        /// Builds a new list on every call, so callers can change it without affecting this node.
        /// </summary>
        IList<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            List<IPlasticTreeNode> result = new List<IPlasticTreeNode>();
            foreach (ChangeCategory category in GetCurrentCategories())
                result.Add(category);
            return result;
        }

        public Codice.Utils.ITreeViewNode GetParent()
        {
            return null;
        }

        public int GetChildrenCount()
        {
            return GetCurrentCategories().Count;
        }

        public Codice.Utils.ITreeViewNode GetChild(int position)
        {
            return GetCurrentCategories()[position];
        }

        /// <summary>
        /// Expects a ChangeCategory. Returns -1 when the child is not among the visible categories,
        /// for example when the filter hides it.
        /// </summary>
        public int GetChildPosition(Codice.Utils.ITreeViewNode child)
        {
            return GetCurrentCategories().IndexOf((ChangeCategory) child);
        }

        /// <summary>
        /// Adds one difference to the category for its merge type, creating that category on first
        /// use.
        /// </summary>
        public void AddDiff(
            Codice.Client.Commands.MountPointWithPath mount,
            Codice.CM.Common.Merge.Difference diff,
            Codice.CM.Common.RevisionMerge merge)
        {
            ChangeCategory category;
            // Categories are keyed by the type that merge.Type gives, as their name and type are;
            // a merged and a replaced diff share a node status but not a category.
            if (!mCategoriesHash.TryGetValue(GetDiffType(merge.Type), out category))
            {
                category = new ChangeCategory(this,
                    GetCategoryName(merge.Type), GetDiffType(merge.Type));

                mCategoriesHash.Add(category.Type, category);
                mCategories.Add(category);

                // Re-sorted on every insertion so the children order stays stable no matter which
                // type arrives first.
                mCategories.Sort(new ChangeCategoryComparer());
            }

            category.AddDiff(mount, diff);
        }

        /// <summary>
        /// Sorts every category, visible or not, so children are already ordered when a filter is
        /// cleared.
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
            // An empty filter clears the subset but is still passed on, so each category also
            // drops its own filtering.
            if (filter.IsEmpty)
            {
                mFilteredCategories = null;

                foreach (ChangeCategory category in mCategories)
                {
                    category.ApplyFilter(filter, columnNames);
                }

                return;
            }

            // Rebuilds the subset in the sorted order of mCategories and leaves out categories
            // with no matching children. A category created by AddDiff while a filter is active
            // shows up only after the next ApplyFilter.
            mFilteredCategories = new List<ChangeCategory>();
            foreach (ChangeCategory category in mCategories)
            {
                category.ApplyFilter(filter, columnNames);

                if (category.GetChildrenCount() > 0)
                    mFilteredCategories.Add(category);
            }
        }

        /// <summary>
        /// Counts diffs over the visible categories. Exactly one uses the singular header; any
        /// other count, zero included, uses the plural. For example, 3 diffs fill the plural
        /// string's {0} with 3.
        /// </summary>
        public string GetHeaderText()
        {
            int count = GetDiffsCount();
            return count == 1 ? GetCategoryNameSingular() : string.Format(
                GetCategoryNamePlural(), count);
        }

        /// <summary>
        /// Counts visible categories, not diffs.
        /// </summary>
        public string GetChildrenCountText()
        {
            return string.Format(PlasticLocalization.GetString(
                PlasticLocalization.Name.ItemsCount), GetChildrenCount());
        }

        public string GetCategoryNameSingular()
        {
            string txt = PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffCategoryHeaderSingular);
            return string.Format(txt, mCategoryName);
        }

        public string GetCategoryNamePlural()
        {
            string txt = PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffCategoryHeaderPlural);
            // Passing the literal "{0}" leaves a placeholder in the result, so the returned text
            // is itself a format string that GetHeaderText fills with the diff count.
            return string.Format(txt, mCategoryName, "{0}");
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
        /// Copied and Added share one name, and a type not listed gets an empty name.
        /// </summary>
        string GetCategoryName(Codice.CM.Common.MergeChangeType type)
        {
            switch (type)
            {
                case Codice.CM.Common.MergeChangeType.Copied:
                case Codice.CM.Common.MergeChangeType.Added:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.AddedMergeDiffCategory);
                case Codice.CM.Common.MergeChangeType.Deleted:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.DeletedMergeDiffCategory);
                case Codice.CM.Common.MergeChangeType.Merged:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergedMergeDiffCategory);
                case Codice.CM.Common.MergeChangeType.Moved:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.MovedMergeDiffCategory);
                case Codice.CM.Common.MergeChangeType.Replaced:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.ReplacedMergeDiffCategory);
            }

            return string.Empty;
        }

        /// <summary>
        /// Copied joins Added, and both Replaced and any unlisted type map to Changed. A shared
        /// category takes its name from whichever merge type created it. For example, if an
        /// unlisted type arrives before Replaced, the Changed category keeps an empty name.
        /// </summary>
        ChangeCategoryType GetDiffType(Codice.CM.Common.MergeChangeType type)
        {
            switch (type)
            {
                case Codice.CM.Common.MergeChangeType.Copied:
                case Codice.CM.Common.MergeChangeType.Added:
                    return ChangeCategoryType.Added;
                case Codice.CM.Common.MergeChangeType.Deleted:
                    return ChangeCategoryType.Deleted;
                case Codice.CM.Common.MergeChangeType.Merged:
                    return ChangeCategoryType.Merged;
                case Codice.CM.Common.MergeChangeType.Moved:
                    return ChangeCategoryType.Moved;
                case Codice.CM.Common.MergeChangeType.Replaced:
                    return ChangeCategoryType.Changed;
            }

            return ChangeCategoryType.Changed;
        }

        /// <summary>
        /// Holds the same categories as mCategories, keyed by type for lookup in AddDiff; the list
        /// keeps the display order.
        /// </summary>
        readonly Dictionary<ChangeCategoryType, ChangeCategory>
            mCategoriesHash;
        readonly List<ChangeCategory> mCategories;
        /// <summary>
        /// Null means no filter is active.
        /// </summary>
        List<ChangeCategory> mFilteredCategories;
        string mCategoryName;
    }
}
