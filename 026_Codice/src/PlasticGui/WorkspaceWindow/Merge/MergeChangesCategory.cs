/*
 * Groups the MergeChangeInfo rows of one kind as a top-level node of the merge tree and points
 * each row back to itself as parent. Name and item count text are built once in the constructor.
 * An active filter swaps in a subset list, and GetChanges, sorting, child enumeration and checked
 * counting all work on that subset. The checked count is cached in mCheckedElementsCount, where -1
 * means unknown: it is recomputed by scanning, nudged by child callbacks, and reset by filtering
 * or bulk checking.
 */
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeChangesCategory : ICheckablePlasticTreeCategory
    {
        /// <summary>
        /// None has no name, caption or remark: every switch on this type returns an empty string
        /// for it.
        /// </summary>
        public enum Type
        {
            None,
            DirectoryConflicts,
            FileConflicts,
            Changed,
            FsProtectionChanged,
            Moved,
            Deleted,
            Added,
            DiscardedConflicts
        }

        public MergeChangesCategory.Type CategoryType { get { return mType; } }

        /// <summary>
        /// The caller's list is stored as is, not copied, replacing the field's initial empty list.
        /// Each row gets this category as parent. The count text uses the full count and is not
        /// rebuilt when a filter is applied.
        /// </summary>
        public MergeChangesCategory(
            Type type,
            bool isIncomingMerge,
            List<MergeChangeInfo> changes,
            bool isCheckeable)
        {
            mType = type;
            mChanges = changes;
            mbIsIncomingMerge = isIncomingMerge;
            mIsCheckeable = isCheckeable;

            foreach (MergeChangeInfo mergeChange in mChanges)
                mergeChange.SetParent(this);

            mCategoryName = GetCategoryNameString(type, isIncomingMerge);
            mChildrenCountText = GetChildrenCountTextString(changes.Count);
        }

        /// <summary>
        /// Counts the visible rows, which is the filtered subset while a filter is active.
        /// </summary>
        public int GetChildrenCount()
        {
            return GetChanges().Count;
        }

        public string GetHeaderText()
        {
            // Categories that are not checkable pass -1 in place of a checked count.
            return GetHeaderTextString(
                mType,
                mbIsIncomingMerge,
                GetChildrenCount(),
                mIsCheckeable ? GetCheckedChangesCount() : -1);
        }

        public string GetCategoryName()
        {
            return   mCategoryName;
        }

        public string GetChildrenCountText()
        {
            return mChildrenCountText;
        }

        /// <summary>
        /// Returns the filtered list when one exists, otherwise the full list; callers that modify
        /// it change that stored list.
        /// </summary>
        public List<MergeChangeInfo> GetChanges()
        {
            if (mFilteredChanges != null)
                return mFilteredChanges;

            return mChanges;
        }

        /// <summary>
        /// The sorted array is copied back into the same list instance, so only the currently
        /// active list is reordered; sorting while filtered leaves the full list in its earlier
        /// order.
        /// </summary>
        public void SortChildren(IComparer<MergeChangeInfo> comparer)
        {
            MergeChangeInfo[] changes = Sorter.MergeSort(GetChanges().ToArray(), comparer);
            GetChanges().Clear();
            GetChanges().AddRange(changes);
        }

        /// <summary>
        /// An empty filter restores the full list. Otherwise the subset is rebuilt from mChanges,
        /// not from the previous subset, so filters do not stack. The checked count is reset
        /// because the visible set has changed.
        /// </summary>
        internal void ApplyFilter(Filter filter, List<string> columnNames)
        {
            if (filter.IsEmpty)
            {
                mFilteredChanges = null;
                mCheckedElementsCount = -1;
                return;
            }

            mFilteredChanges = new List<MergeChangeInfo>();
            foreach (MergeChangeInfo mergeChange in mChanges)
            {
                if (filter.IsMatch(mergeChange, columnNames))
                    mFilteredChanges.Add(mergeChange);
            }

            mCheckedElementsCount = -1;
        }

        internal void UpdateCheckedElementsCount(bool isChecked)
        {
            // While the count is unknown, child updates are ignored; the next
            // GetCheckedChangesCount rescans instead.
            if (mCheckedElementsCount == -1)
                return;

            if (isChecked)
            {
                mCheckedElementsCount++;
                return;
            }

            mCheckedElementsCount--;
        }

        /// <summary>
        /// Lazy count: for example, 5 visible rows with 2 checked caches 2, and later child
        /// callbacks move it up or down by one.
        /// </summary>
        int GetCheckedChangesCount()
        {
            if (mCheckedElementsCount != -1)
                return mCheckedElementsCount;

            mCheckedElementsCount = 0;

            foreach (MergeChangeInfo mergeChange in GetChanges())
            {
                if (!((ICheckablePlasticTreeNode)mergeChange).IsChecked())
                    continue;

                mCheckedElementsCount++;
            }

            return mCheckedElementsCount;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return GetChildrenCount();
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return null;
        }

        void ICheckablePlasticTreeCategory.UpdateCheckedState(bool isChecked)
        {
            // The count is set to -1 first so the per-child callbacks into
            // UpdateCheckedElementsCount are ignored during the loop; after it, the count is set
            // directly to all visible rows or 0. Only visible rows are updated.
            mCheckedElementsCount = -1;

            foreach (MergeChangeInfo mergeChange in GetChanges())
            {
                ((ICheckablePlasticTreeNode)mergeChange).UpdateCheckedState(isChecked);
            }

            if (isChecked)
            {
                mCheckedElementsCount = GetChanges().Count;
                return;
            }

            mCheckedElementsCount = 0;
        }

        string ICheckablePlasticTreeCategory.GetHeaderText()
        {
            return GetHeaderText();
        }

        int ICheckablePlasticTreeCategory.GetCheckedChangesCount()
        {
            return GetCheckedChangesCount();
        }

        /// <summary>
        /// Builds a new list on each call, wrapping the rows currently visible.
        /// </summary>
        IList<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            List<IPlasticTreeNode> children = new List<IPlasticTreeNode>();
            foreach (MergeChangeInfo mergeChangeInfo in GetChanges())
                children.Add(mergeChangeInfo);
            return children;
        }

        /// <summary>
        /// Chooses the caption for each category from the visible count and the checked count; only
        /// FileConflicts and Changed also depend on the merge direction.
        /// </summary>
        static string GetHeaderTextString(
            MergeChangesCategory.Type type,
            bool isIncomingMerge,
            int currentChangesCount,
            int checkedChangesCount)
        {
            switch (type)
            {
                case MergeChangesCategory.Type.DirectoryConflicts:
                    return MergeViewTexts.GetDirectoryStructureConflictsCaption(
                        currentChangesCount, checkedChangesCount);

                case MergeChangesCategory.Type.FileConflicts:
                    return MergeViewTexts.GetFileChangesInConflictCaption(
                        currentChangesCount, checkedChangesCount, isIncomingMerge);

                case MergeChangesCategory.Type.Changed:
                    return MergeViewTexts.GetChangesMadeInSourceOfMergeCaption(
                        currentChangesCount, checkedChangesCount, isIncomingMerge);

                case MergeChangesCategory.Type.FsProtectionChanged:
                    return MergeViewTexts.GetFilesystemPermissionsChangesToApply(
                        currentChangesCount, checkedChangesCount);

                case MergeChangesCategory.Type.Moved:
                    return MergeViewTexts.GetMovesToApplyCaption(
                        currentChangesCount, checkedChangesCount);

                case MergeChangesCategory.Type.Deleted:
                    return MergeViewTexts.GetDeletesToApplyCaption(
                        currentChangesCount, checkedChangesCount);

                case MergeChangesCategory.Type.Added:
                    return MergeViewTexts.GetNewItemsToDownloadCaption(
                        currentChangesCount, checkedChangesCount);

                case MergeChangesCategory.Type.DiscardedConflicts:
                    return MergeViewTexts.GetDiscardedConflictsCaption(
                        currentChangesCount, checkedChangesCount);
            }

            return string.Empty;
        }

        /// <summary>
        /// Only FileConflicts and Changed choose between the Theirs and Mine texts, depending on
        /// the merge direction.
        /// </summary>
        static string GetCategoryNameString(Type type, bool isIncomingMerge)
        {
            switch (type)
            {
                case Type.DirectoryConflicts:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.ChangesWithDirectoryConflictsCategory);
                case Type.FileConflicts:
                    return PlasticLocalization.GetString(isIncomingMerge ?
                        PlasticLocalization.Name.MergeChangesInConflictCategoryTheirs :
                        PlasticLocalization.Name.MergeChangesInConflictCategoryMine);
                case Type.Changed:
                    return  PlasticLocalization.GetString(isIncomingMerge ?
                        PlasticLocalization.Name.MergeChangesInSourceBranchCategoryTheirs :
                        PlasticLocalization.Name.MergeChangesInSourceBranchCategoryMine);
                case Type.FsProtectionChanged:
                    return  PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeFileSystemPermissionsChangesToApplyCategory);
                case Type.Moved:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeMovesToApplyCategory);
                case Type.Deleted:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeDeletesToApplyCategory);
                case Type.Added:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeNewItemsToDownloadCategory);
                case Type.DiscardedConflicts:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeDiscardedConflictsCategory);
            }

            return string.Empty;
        }

        /// <summary>
        /// Fills the localized ItemsCount format string with the number of rows.
        /// </summary>
        static string GetChildrenCountTextString(int changesCount)
        {
            return string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.ItemsCount),
                changesCount);
        }

        /// <summary>
        /// Null while no filter is active; set by ApplyFilter.
        /// </summary>
        List<MergeChangeInfo> mFilteredChanges;

        readonly string mCategoryName;
        readonly string mChildrenCountText;
        readonly bool mbIsIncomingMerge;
        readonly MergeChangesCategory.Type mType;
        readonly bool mIsCheckeable;
        /// <summary>
        /// -1 means the count is unknown and must be recomputed by GetCheckedChangesCount.
        /// </summary>
        int mCheckedElementsCount = -1;

        /// <summary>
        /// The constructor always replaces this initial empty list with the caller's list.
        /// </summary>
        readonly List<MergeChangeInfo> mChanges = new List<MergeChangeInfo>();
    }
}
