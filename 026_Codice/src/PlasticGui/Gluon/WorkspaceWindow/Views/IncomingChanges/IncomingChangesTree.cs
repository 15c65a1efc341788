/*
 * Builds the incoming changes tree. Differences from each mount's out-of-date items and the file
 * conflicts are wrapped as changes, grouped into up to five categories, and each change is linked
 * to its category. Categories appear in a fixed order (conflicts, changed, moved, deleted, added),
 * and an empty group gets no category. Sort reorders each category's children with a comparer
 * chosen by the category's size, reusing two cached comparers that are reconfigured on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.Client.GameUI;
using Codice.Client.GameUI.Update;
using Codice.CM.Common.Merge;
using Codice.LogWrapper;

using PlasticGui.WorkspaceWindow;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public class IncomingChangesTree : IPlasticTree
    {
        /// <summary>
        /// Being private, the constructor is reached only through the static builders below.
        /// </summary>
        IncomingChangesTree()
        {
        }

        public bool IsEmpty()
        {
            return mCategories.Count == 0;
        }

        public List<IncomingChangeCategory> GetNodes()
        {
            return mCategories;
        }

        public void Sort(string key, bool bAscending)
        {
            // TickCount is in milliseconds and feeds only the debug log.
            int before = Environment.TickCount;

            foreach (IncomingChangeCategory category in mCategories)
            {
                // Categories with more than 10000 children switch to ordinal text comparison, so
                // their paths sort by plain character order; at exactly 10000 the standard sorter
                // is still used.
                IComparer<IncomingChangeInfo> comparer =
                    category.GetChildrenCount() > 10000 ?
                        GetFastComparer(key, bAscending) :
                        GetStandardComparer(key, bAscending);

                category.SortChildren(comparer);
            }

            mLog.DebugFormat(
                "Incoming changes view sorted ({0}) in {1} ms.",
                key, Environment.TickCount - before);
        }

        public static IncomingChangesTree BuildEmptyForTesting()
        {
            return new IncomingChangesTree();
        }

        /// <summary>
        /// Both input lists must be non-null; empty lists give an empty tree.
        /// </summary>
        public static IncomingChangesTree BuildIncomingChangeCategories(
            CheckedStateManager checkedStateManager,
            List<OutOfDateItemsByMount> outOfDateItemsByMountList,
            List<GluonFileConflict> fileConflicts)
        {
            List<IncomingChangeInfo> added = new List<IncomingChangeInfo>();
            List<IncomingChangeInfo> changed = new List<IncomingChangeInfo>();
            List<IncomingChangeInfo> deleted = new List<IncomingChangeInfo>();
            List<IncomingChangeInfo> moved = new List<IncomingChangeInfo>();

            // Items from all mounts are merged into one list per kind, in mount order.
            foreach (OutOfDateItemsByMount item in outOfDateItemsByMountList)
            {
                FillIncomingChangesList(
                    checkedStateManager,
                    item.Mount,
                    item.Added,
                    added);

                FillIncomingChangesList(
                    checkedStateManager,
                    item.Mount,
                    item.Deleted,
                    deleted);

                FillIncomingChangesList(
                    checkedStateManager,
                    item.Mount,
                    item.Moved,
                    moved);

                FillIncomingChangesList(
                    checkedStateManager,
                    item.Mount,
                    item.Changed,
                    changed);
            }

            var incomingChangesTree = new IncomingChangesTree();

            // Conflicts are added first; with no conflicts and no differences the tree stays empty
            // and IsEmpty returns true.
            if (fileConflicts.Count > 0)
            {
                incomingChangesTree.mCategories.Add(BuildIncomingChangeCategory(
                    BuildIncomingChangesFromConflicts(checkedStateManager, fileConflicts),
                    PlasticLocalization.Name.MergeFileChangesInConflictForIncomingViewCategory,
                    IncomingChangeCategory.Type.Conflicted));
            }

            if (changed.Count > 0)
            {
                incomingChangesTree.mCategories.Add(BuildIncomingChangeCategory(
                    changed,
                    PlasticLocalization.Name.MergeChangesMadeInSourceOfMergeForIncomingViewCategory,
                    IncomingChangeCategory.Type.Changed));
            }

            if (moved.Count > 0)
            {
                incomingChangesTree.mCategories.Add(BuildIncomingChangeCategory(
                    moved,
                    PlasticLocalization.Name.MergeMovesToApplyCategory,
                    IncomingChangeCategory.Type.Moved));
            }

            if (deleted.Count > 0)
            {
                incomingChangesTree.mCategories.Add(BuildIncomingChangeCategory(
                    deleted,
                    PlasticLocalization.Name.MergeDeletesToApplyCategory,
                    IncomingChangeCategory.Type.Deleted));
            }

            if (added.Count > 0)
            {
                incomingChangesTree.mCategories.Add(BuildIncomingChangeCategory(
                    added,
                    PlasticLocalization.Name.MergeNewItemsToDownloadCategory,
                    IncomingChangeCategory.Type.Added));
            }

            return incomingChangesTree;
        }

        int IPlasticTree.GetNodesCount()
        {
            return GetNodes().Count;
        }

        List<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            // Returns a new list, so adding to or removing from it does not change the tree.
            return GetNodes().Cast<IPlasticTreeNode>().ToList();
        }

        /// <summary>
        /// Filtering leaves the categories unchanged.
        /// </summary>
        void IPlasticTree.Filter(
            Filter filter, List<string> columnNames)
        {
        }

        IncomingChangeInfoComparer GetStandardComparer(string key, bool bAscending)
        {
            // Created on first use and then shared by every category sorted in this tree;
            // SetupSorting overwrites the key and direction each time.
            if (mStandardComparer == null)
                mStandardComparer = IncomingChangeInfoComparer.Build();

            mStandardComparer.SetupSorting(key, bAscending);

            return mStandardComparer;
        }

        IncomingChangeInfoComparer GetFastComparer(string key, bool bAscending)
        {
            if (mFastComparer == null)
                mFastComparer = IncomingChangeInfoComparer.BuildWithFastTextComparer();

            mFastComparer.SetupSorting(key, bAscending);

            return mFastComparer;
        }

        static IncomingChangeCategory BuildIncomingChangeCategory(
            List<IncomingChangeInfo> changes,
            PlasticLocalization.Name categoryName,
            IncomingChangeCategory.Type categoryType)
        {
            var category = new IncomingChangeCategory(
                PlasticLocalization.GetString(categoryName),
                categoryType);

            // Each change gets its parent before the list is handed over, since its category type
            // and checked state are read through that parent.
            foreach (IncomingChangeInfo incomingChange in changes)
                incomingChange.SetCategory(category);

            // The category keeps this list itself, not a copy.
            category.SetChanges(changes);
            return category;
        }

        static List<IncomingChangeInfo> BuildIncomingChangesFromConflicts(
            CheckedStateManager checkedStateManager,
            List<GluonFileConflict> conflicts)
        {
            List<IncomingChangeInfo> incomingChanges = new List<IncomingChangeInfo>();

            foreach (GluonFileConflict conflict in conflicts)
            {
                // Conflicts use the same state manager, so their checked state is kept under their
                // path and the conflicted category number.
                incomingChanges.Add(new IncomingChangeInfo(conflict, checkedStateManager));
            }

            return incomingChanges;
        }

        static void FillIncomingChangesList<T>(
            CheckedStateManager checkedStateManager,
            MountPointWithPath mount,
            List<T> differences,
            List<IncomingChangeInfo> changes) where T : Difference
        {
            foreach (T difference in differences)
            {
                // Xlink changes are left out of every category.
                if (difference is DiffXlinkChanged)
                    continue;

                changes.Add(new IncomingChangeInfo(mount, difference, checkedStateManager));
            }
        }

        /// <summary>
        /// Used only for the sort timing message.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("IncomingChangesTree");

        IncomingChangeInfoComparer mStandardComparer;
        IncomingChangeInfoComparer mFastComparer;

        /// <summary>
        /// Starts empty, so a tree from BuildEmptyForTesting reports IsEmpty.
        /// </summary>
        List<IncomingChangeCategory> mCategories = new List<IncomingChangeCategory>();
    }
}
