/*
 * Groups the differences of a diff view into a tree of categories and keeps a filtered view of
 * that tree for display. BuildCategories must run first: it replaces the category list and clears
 * any filter. It adds the plain change categories first, then one group per refactor set, then one
 * group per merge source. GetNodes returns the filtered list while a non-empty filter is active,
 * otherwise the full list. Sort and Filter both walk the full list, so a later sort also reorders
 * the categories shown by an active filter, since both lists hold the same objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui.Diff;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class DiffTree : ITreeSortable, IPlasticTree
    {
        public void BuildCategories(
            DiffViewDifferencesSet differencesSet,
            BranchResolver brResolver)
        {
            // A new build discards every earlier category, so rebuilding after a filter shows the
            // whole tree again until Filter is called.
            mCategories = new List<IDiffCategory>();

            // Clearing the filtered list makes GetNodes fall back to the new full list instead of
            // returning categories from the previous build.
            mFilteredCategories = null;

            // Top-level categories get no parent group, and only here is the file-system
            // protection list passed in.
            List<ChangeCategory> changeCategories = BuildCategories(
                differencesSet.Merged,
                differencesSet.Changed,
                differencesSet.Added,
                differencesSet.Moved,
                differencesSet.Deleted,
                differencesSet.FsProtectionChanged,
                null);

            foreach (ChangeCategory changeCat in changeCategories)
            {
                mCategories.Add(changeCat);
            }

            // Refactor groups are numbered from 1, because the counter is incremented before it is
            // used in the group title.
            int refactorNum = 0;
            foreach (RefactorDifferencesSet refactor in differencesSet.RefactorGroups)
            {
                CategoryGroup refactorGroup = new CategoryGroup(
                    PlasticLocalization.GetString(PlasticLocalization.Name.RefactorGroupNode, ++refactorNum),
                    CategoryGroup.Type.RefactorGroup);
                // Refactor groups have no file-system protection category, so null is passed for
                // that list and the group becomes the parent of each category built.
                List<ChangeCategory> refChangeCategories = BuildCategories(
                    refactor.Merged,
                    refactor.Changed,
                    refactor.Added,
                    refactor.Moved,
                    refactor.Deleted,
                    null,
                    refactorGroup);
                foreach (ChangeCategory changeCat in refChangeCategories)
                {
                    refactorGroup.AddCategory(changeCat);
                }
                mCategories.Add(refactorGroup);
            }

            // Each merge source becomes one group whose title names the source changeset, branch
            // and repository.
            foreach (MergedDifferenceSet mergeToDifferences in differencesSet.Merges)
            {
                CategoryGroup mergeCat = new CategoryGroup(
                    GetMergeString(mergeToDifferences.RepSpec, brResolver, mergeToDifferences.Link),
                    CategoryGroup.Type.MergeCategory);

                // Entries are tagged with their kind of merge change as they are added, so one
                // group can hold added, replaced, merged, moved and deleted entries together.
                foreach (DiffViewEntry diffViewEntry in mergeToDifferences.MergeAdded)
                {
                    mergeCat.AddDiff(diffViewEntry, MergeChangeType.Added);
                }

                foreach (DiffViewEntry diffViewEntry in mergeToDifferences.MergeChanged)
                {
                    mergeCat.AddDiff(diffViewEntry, MergeChangeType.Replaced);
                }

                foreach (DiffViewEntry diffViewEntry in mergeToDifferences.Merged)
                {
                    mergeCat.AddDiff(diffViewEntry, MergeChangeType.Merged);
                }

                foreach (DiffViewEntry diffViewEntry in mergeToDifferences.MergeMoved)
                {
                    mergeCat.AddDiff(diffViewEntry, MergeChangeType.Moved);
                }

                foreach (DiffViewEntry diffViewEntry in mergeToDifferences.MergeDeleted)
                {
                    mergeCat.AddDiff(diffViewEntry, MergeChangeType.Deleted);
                }

                mCategories.Add(mergeCat);
            }
        }

        /// <summary>
        /// Builds one category for each non-empty list and skips empty lists, so a set with no
        /// changes yields an empty result. The result is then ordered by ChangeCategoryComparer
        /// rather than by the order of the checks below.
        /// </summary>
        private static List<ChangeCategory> BuildCategories(
            List<DiffViewEntry> merged,
            List<DiffViewEntry> changed,
            List<DiffViewEntry> added,
            List<DiffViewEntry> moved,
            List<DiffViewEntry> deleted,
            List<DiffViewEntry> fsProtectionChanged,
            CategoryGroup parent)
        {
            List<ChangeCategory> categories = new List<ChangeCategory>();

            if (merged.Count > 0)
                categories.Add(BuildCategory(ChangeCategoryType.Merged, merged, parent));

            if (changed.Count > 0)
                categories.Add(BuildCategory(ChangeCategoryType.Changed, changed, parent));

            if (added.Count > 0)
                categories.Add(BuildCategory(ChangeCategoryType.Added, added, parent));

            if (moved.Count > 0)
                categories.Add(BuildCategory(ChangeCategoryType.Moved, moved, parent));

            if (deleted.Count > 0)
                categories.Add(BuildCategory(ChangeCategoryType.Deleted, deleted, parent));

            // Only this list is checked for null, because the refactor path passes null here while
            // the other lists are always passed in.
            if (fsProtectionChanged != null && fsProtectionChanged.Count > 0)
                categories.Add(BuildCategory(ChangeCategoryType.FSProtection, fsProtectionChanged, parent));

            categories.Sort(new ChangeCategoryComparer());
            return categories;
        }

        private static ChangeCategory BuildCategory(
            ChangeCategoryType type,
            List<DiffViewEntry> changes,
            CategoryGroup parent)
        {
            ChangeCategory category = new ChangeCategory(
                parent,
                GetCategoryName(type), type);

            foreach (DiffViewEntry change in changes)
                category.AddDiffViewEntry(change);

            return category;
        }

        /// <summary>
        /// Maps a category type to its localized display name; a type without a case gets an empty
        /// name.
        /// </summary>
        static string GetCategoryName(ChangeCategoryType type)
        {
            switch (type)
            {
                case ChangeCategoryType.Merged:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MergedDiffCategory);
                case ChangeCategoryType.Changed:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.ChangedDiffCategory);
                case ChangeCategoryType.Added:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.AddedDiffCategory);
                case ChangeCategoryType.Moved:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MovedDiffCategory);
                case ChangeCategoryType.Deleted:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DeletedDiffCategory);
                case ChangeCategoryType.FSProtection:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.FSProtectionDiffCategory);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reuses one comparer instance for the tree and reinitializes it with the new key and
        /// direction on each call.
        /// </summary>
        IComparer<ClientDiffInfo> GetComparer(string key, bool bAscending)
        {
            if (mComparer == null)
                mComparer = new ClientDiffInfoComparer();

            mComparer.Initialize(key, bAscending);
            return mComparer;
        }

        /// <summary>
        /// Builds a merge group title of the form "cs:{changeset}@{branch}@{repository}". For
        /// example, changeset 42 on branch /main gives "cs:42@/main@" followed by the repository
        /// spec text. If the merge link's source is not a changeset, the title is empty.
        /// </summary>
        string GetMergeString(
            RepositorySpec repSpec,
            BranchResolver brResolver,
            LinkRealizationInfo link)
        {
            ChangesetInfo changesetInfo = link.SourceObject as ChangesetInfo;

            if (changesetInfo == null)
                return string.Empty;

            BranchInfo branchInfo = brResolver.GetBranchInfo(
                repSpec, changesetInfo.BranchId);

            return string.Format("cs:{0}@{1}@{2}",
                changesetInfo.ChangesetId, branchInfo.BranchName, repSpec);
        }

        public List<IDiffCategory> GetNodes()
        {
            if (mFilteredCategories != null)
                return mFilteredCategories;

            return mCategories;
        }

        /// <summary>
        /// Sorts the children inside each category; the order of the categories themselves is left
        /// unchanged.
        /// </summary>
        public void Sort(string key, bool bAscending)
        {
            IComparer<ClientDiffInfo> comparer = GetComparer(key, bAscending);

            foreach (IDiffCategory category in mCategories)
            {
                category.SortChildren(comparer);
            }
        }

        /// <summary>
        /// With an empty filter the filtered list is dropped, so GetNodes shows every category, and
        /// the empty filter is still passed to each category. With any other filter, only
        /// categories that still have children after filtering are kept.
        /// </summary>
        public void Filter(
            Filter filter, List<string> columnNames)
        {
            if (filter.IsEmpty)
            {
                mFilteredCategories = null;
                foreach (IDiffCategory category in mCategories)
                {
                    IDiffCategory diffCategory = category;
                    diffCategory.ApplyFilter(filter, columnNames);
                }
            }
            else
            {
                mFilteredCategories = new List<IDiffCategory>();
                foreach (IDiffCategory category in mCategories)
                {
                    IDiffCategory diffCategory = category;
                    diffCategory.ApplyFilter(filter, columnNames);

                    if (diffCategory.GetChildrenCount() > 0)
                        mFilteredCategories.Add(diffCategory);
                }
            }
        }

        int IPlasticTree.GetNodesCount()
        {
            return GetNodes().Count;
        }

        List<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            // Copies the current nodes into a new list typed for the tree interface, so changes to
            // the returned list do not affect this tree.
            return GetNodes().Cast<IPlasticTreeNode>().ToList();
        }

        void IPlasticTree.Filter(Filter filter, List<string> columnNames)
        {
            Filter(filter, columnNames);
        }

        /// <summary>
        /// Full list of categories from the last build, in build order.
        /// </summary>
        List<IDiffCategory> mCategories;
        /// <summary>
        /// Null means no filter is active. Otherwise it holds the categories that kept at least one
        /// child under the last non-empty filter.
        /// </summary>
        List<IDiffCategory> mFilteredCategories;

        ClientDiffInfoComparer mComparer;
    }
}
