/*
 * Holds one category's pending changes as tree children and keeps three things in step: the full
 * list, an optional filtered list that replaces it for display, sorting and checking, and a map
 * from each shown change to its index. Construction, sorting and filtering each end with
 * UpdatePositions, since otherwise GetChildPosition would return old indexes or miss keys. The
 * checked count starts from the checked state manager and then moves by one per
 * UpdateCheckedElementsCount call, so the header check box reads a counter instead of rescanning
 * the children.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    /// <summary>
    /// Category node of the pending changes tree (changed, added, deleted or moved items). It
    /// counts its checked changes so the header check box can show all, some or none.
    /// </summary>
    public class PendingChangeCategory :
        IPendingChangesNode, ITreeViewNode, ICheckablePlasticTreeCategory, IPlasticTreeNode
    {
        public PendingChangeCategory(
            ITreeViewNode parent,
            string wkPath,
            string categoryName,
            List<ChangeInfo> changes,
            PendingChangesViewCheckedStateManager checkedStateManager)
        {
            mParent = parent;
            mCategoryName = categoryName;
            mChanges = new List<PendingChangeInfo>();

            // Each change is wrapped with this category as owner; a change the manager already
            // holds as checked counts at once.
            foreach (ChangeInfo change in changes)
            {
                mChanges.Add(new PendingChangeInfo(wkPath, this, change, checkedStateManager));

                if (checkedStateManager.GetCheckedValue(change))
                    mCheckedChangesCount++;
            }

            // No filter is set yet, so positions map the full list.
            UpdatePositions();
        }

        public int GetChildrenCount()
        {
            // Counts only shown changes: with a filter set, hidden ones are left out.
            return GetCurrentChangesList().Count;
        }

        public bool IsChecked()
        {
            // Compares against the full list, not the filtered one: 3 of 3 checked gives true even
            // if a filter shows 1; an empty category (0 of 0) is neither checked nor partly
            // checked.
            return mCheckedChangesCount > 0 && mCheckedChangesCount == mChanges.Count;
        }

        public bool IsPartiallyChecked()
        {
            // With 2 of 5 checked this is true; with 0 or 5 of 5 it is false.
            return mCheckedChangesCount > 0 && mCheckedChangesCount < mChanges.Count;
        }

        /// <summary>
        /// Called by a change of this category when its check box changes.
        /// </summary>
        public void UpdateCheckedElementsCount(bool isChecked)
        {
            // The count stays right only if every call reflects a real flip of one child; a
            // repeated call with the same value moves it again.
            mCheckedChangesCount += isChecked ? 1 : -1;
        }

        public string GetHeaderText()
        {
            int count = GetCurrentChangesList().Count;
            // One shown change takes the singular form with only the name; 0 or 4 changes take the
            // plural with name and count.
            return (count == 1) ?
                string.Format(PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffCategoryHeaderSingular), mCategoryName) :
                string.Format(PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffCategoryHeaderPlural), mCategoryName, count);
        }

        public int GetCheckedChangesCount()
        {
            return mCheckedChangesCount;
        }

        /// <summary>
        /// Only the visible changes are checked or unchecked.
        /// </summary>
        public void UpdateCheckedState(bool isChecked)
        {
            // The counter is not changed here directly, only through each child's own update.
            foreach (ICheckablePlasticTreeNode change in GetCurrentChangesList())
                change.UpdateCheckedState(isChecked);
        }

        void IPendingChangesNode.SortChildren(IComparer<PendingChangeInfo> comparer)
        {
            // Sorts the current list in place, so with a filter set only the filtered copy is
            // reordered; positions are rebuilt because indexes moved.
            GetCurrentChangesList().Sort(comparer);
            UpdatePositions();
        }

        void IPendingChangesNode.ApplyFilter(Filter filter, List<string> columnNames)
        {
            // An empty filter drops the filtered list, so the full list shows again.
            if (filter.IsEmpty)
            {
                mFilteredChanges = null;
                UpdatePositions();
                return;
            }

            // Always filters the full list, so a new filter does not narrow the last one, and any
            // sorted order of the old filtered list is lost.
            mFilteredChanges = mChanges.Where(
                change => filter.IsMatch(change, columnNames)).ToList();
            UpdatePositions();
        }

        List<PendingChangeInfo> IPendingChangesNode.GetCurrentChanges()
        {
            return GetCurrentChangesList();
        }

        List<ChangeInfo> IPendingChangesNode.GetDependenciesCandidates(
            List<ChangeInfo> selectedChanges, bool bExcludePrivates)
        {
            List<ChangeInfo> result = new List<ChangeInfo>();

            // Walks the full list, so changes hidden by a filter can still be candidates.
            foreach (PendingChangeInfo change in mChanges)
            {
                if (selectedChanges.Contains(change.ChangeInfo))
                    continue;

                if (bExcludePrivates && IsPrivate(change.ChangeInfo))
                    continue;

                result.Add(change.ChangeInfo);
            }

            return result;
        }

        void IPendingChangesNode.GetCheckedChanges(
            bool bExcludePrivates,
            out List<ChangeInfo> changes,
            out List<ChangeInfo> dependenciesCandidates)
        {
            changes = new List<ChangeInfo>();
            dependenciesCandidates = new List<ChangeInfo>();

            // Also walks the full list; each change not excluded lands in exactly one of the two
            // lists.
            foreach (PendingChangeInfo change in mChanges)
            {
                if (bExcludePrivates && IsPrivate(change.ChangeInfo))
                    continue;

                if (((ICheckablePlasticTreeNode)change).IsChecked())
                {
                    changes.Add(change.ChangeInfo);
                    continue;
                }

                dependenciesCandidates.Add(change.ChangeInfo);
            }
        }

        ITreeViewNode ITreeViewNode.GetParent()
        {
            return mParent;
        }

        ITreeViewNode ITreeViewNode.GetChild(int position)
        {
            return GetCurrentChangesList()[position];
        }

        int ITreeViewNode.GetChildPosition(ITreeViewNode child)
        {
            // Throws if child is not a PendingChangeInfo or not in the shown list, e.g. hidden by
            // the filter.
            return mPositions[(PendingChangeInfo)child];
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            // Gives null when there is no parent or the parent is not an IPlasticTreeNode.
            return mParent as IPlasticTreeNode;
        }

        IList<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            // A new list each call, so changing it does not touch this category.
            return GetCurrentChangesList().Cast<IPlasticTreeNode>().ToList();
        }

        static bool IsPrivate(ChangeInfo change)
        {
            // Either Private or Ignored is enough to count as private.
            return ChangeTypesOperator.ContainsAny(
                change.ChangeTypes, ChangeTypes.Private | ChangeTypes.Ignored);
        }

        List<PendingChangeInfo> GetCurrentChangesList()
        {
            if (mFilteredChanges != null)
                return mFilteredChanges;

            return mChanges;
        }

        void UpdatePositions()
        {
            int position = 0;
            // Cleared first because the map is reused; shown changes A, B, C map to 0, 1, 2.
            mPositions.Clear();

            foreach (PendingChangeInfo change in GetCurrentChangesList())
                mPositions.Add(change, position++);
        }

        /// <summary>
        /// Null when no filter is set; otherwise a subset of mChanges in their order at filter
        /// time.
        /// </summary>
        List<PendingChangeInfo> mFilteredChanges;
        /// <summary>
        /// Counts checked changes over the full list, whatever the filter.
        /// </summary>
        int mCheckedChangesCount;

        readonly List<PendingChangeInfo> mChanges;
        readonly Dictionary<PendingChangeInfo, int> mPositions =
            new Dictionary<PendingChangeInfo, int>();
        readonly string mCategoryName;
        readonly ITreeViewNode mParent;
    }
}
