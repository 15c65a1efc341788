/*
 * Groups the incoming changes of one kind under a tree header and tracks how many of them are
 * checked. The count is cached in mCheckedElementsCount. It is computed lazily by walking the
 * changes, kept current as each child reports a real toggle through UpdateCheckedElementsCount,
 * and set directly when the whole category is checked or unchecked. The list passed to SetChanges
 * is held by reference, and it must be set before counting, sorting or listing children.
 */
using System.Collections.Generic;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public class IncomingChangeCategory :
        ICheckablePlasticTreeCategory,
        IPlasticTreeNode
    {
        public Type CategoryType { get { return mType; } }
        public string CategoryName { get { return mCategoryName;} }

        public IncomingChangeCategory(string categoryName, Type type)
        {
            mCategoryName = categoryName;
            mType = type;
        }

        /// <summary>
        /// Reads as checked only when every change is checked; an empty category has a count of
        /// zero and so reads unchecked.
        /// </summary>
        public bool IsChecked()
        {
            int checkedChangesCount = GetCheckedChangesCount();

            if (checkedChangesCount == 0)
                return false;

            return checkedChangesCount == mChanges.Count;
        }

        public int GetChildrenCount()
        {
            return GetChanges().Count;
        }

        public string GetCheckedChangesText()
        {
            return string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.ItemsSelected),
                GetCheckedChangesCount(),
                GetChildrenCount());
        }

        public List<IncomingChangeInfo> GetChanges()
        {
            return mChanges;
        }

        public void SetChanges(List<IncomingChangeInfo> changes)
        {
            mChanges = changes;
        }

        public void SortChildren(IComparer<IncomingChangeInfo> comparer)
        {
            // The merge sort works on a copy, and the sorted items are then copied back into the
            // same list so anyone holding that list sees the new order.
            IncomingChangeInfo[] array = Sorter.MergeSort(mChanges.ToArray(), comparer);

            mChanges.Clear();
            mChanges.AddRange(array);
        }

        public void UpdateCheckedState(bool isChecked)
        {
            // Marking the count unknown first makes the loop's child callbacks to
            // UpdateCheckedElementsCount return early instead of shifting a stale count; the exact
            // value is set after the loop.
            mCheckedElementsCount = -1;

            foreach (IncomingChangeInfo change in mChanges)
            {
                ((ICheckablePlasticTreeNode)change).UpdateCheckedState(isChecked);
            }

            if (isChecked)
            {
                mCheckedElementsCount = mChanges.Count;
                return;
            }

            mCheckedElementsCount = 0;
        }

        public string GetHeaderText()
        {
            int count = GetChildrenCount();

            // For example, 3 changes with 2 checked give the category name followed by the plural
            // text formatted with 2 and 3 in parentheses; exactly one change selects the singular
            // text.
            return string.Format(
                CATEGORY_HEADER_FORMAT,
                mCategoryName,
                string.Format(
                    count == 1 ?
                        PlasticLocalization.GetString(PlasticLocalization.Name.ItemsSelectedForGluonSingular) :
                        PlasticLocalization.GetString(PlasticLocalization.Name.ItemsSelectedForGluonPlural),
                    GetCheckedChangesCount(), count));
        }

        internal void UpdateCheckedElementsCount(bool isChecked)
        {
            // -1 means the count is not known yet, so it is left for GetCheckedChangesCount to
            // rebuild rather than adjusted.
            if (mCheckedElementsCount == -1)
                return;

            if (isChecked)
            {
                mCheckedElementsCount = mCheckedElementsCount + 1;
            }
            else
            {
                mCheckedElementsCount = mCheckedElementsCount - 1;
            }
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return GetChildrenCount();
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            // Categories are top-level nodes and have no parent.
            return null;
        }

        IList<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            List<IPlasticTreeNode> nodes = new List<IPlasticTreeNode>();

            foreach (IncomingChangeInfo change in GetChanges())
                nodes.Add(change);

            return nodes;
        }

        void ICheckablePlasticTreeCategory.UpdateCheckedState(bool isChecked)
        {
            UpdateCheckedState(isChecked);
        }

        string ICheckablePlasticTreeCategory.GetHeaderText()
        {
            return GetHeaderText();
        }

        int ICheckablePlasticTreeCategory.GetCheckedChangesCount()
        {
            return GetCheckedChangesCount();
        }

        int GetCheckedChangesCount()
        {
            if (mCheckedElementsCount != -1)
                return mCheckedElementsCount;

            // Counts the children whose checked value is true; a child unseen by the state manager
            // is stored as checked and so is counted.
            mCheckedElementsCount = 0;

            foreach (IncomingChangeInfo change in mChanges)
            {
                if (!((ICheckablePlasticTreeNode)change).IsChecked())
                    continue;

                mCheckedElementsCount = mCheckedElementsCount + 1;
            }

            return mCheckedElementsCount;
        }

        List<IncomingChangeInfo> mChanges;

        int mCheckedElementsCount = -1;

        readonly string mCategoryName;
        readonly Type mType;

        const string CATEGORY_HEADER_FORMAT = "{0} ({1})";

        public enum Type
        {
            None,
            Conflicted,
            Changed,
            Moved,
            Deleted,
            Added
        }
    }
}
