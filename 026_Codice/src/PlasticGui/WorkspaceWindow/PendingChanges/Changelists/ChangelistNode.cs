/*
 * Wraps one changelist's pending-change categories as a root node of the pending changes tree,
 * serving them through several tree interfaces. SetChanges stores the full category list.
 * ApplyFilter may replace it with a filtered subset. Every child query goes through GetNodes,
 * which returns the filtered list when one exists and the full list otherwise. A child-to-position
 * dictionary is rebuilt whenever the visible list changes, so GetChildPosition agrees with
 * GetChild. SetChanges has to run before any child query, because the category list starts out
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.Utils;
using PlasticGui;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public class ChangelistNode : IPendingChangesNode, ITreeViewNode, ICheckablePlasticTreeCategoryGroup, IPlasticTreeNode
    {
        public ChangeListInfo ChangelistInfo { get { return mChangelistInfo; } }

        public ChangelistNode(ChangeListInfo changelistInfo)
        {
            mChangelistInfo = changelistInfo;
            // The header is the changelist name, plus " - " and the description when that is
            // non-empty: name "Docs" with description "WIP" gives "Docs - WIP".
            mHeaderText = changelistInfo.Name;

            if (!string.IsNullOrEmpty(changelistInfo.Description))
                mHeaderText += " - " + changelistInfo.Description;
        }

        public void SetChanges(List<IPendingChangesNode> changeCategories)
        {
            // Cast throws InvalidCastException if any element is not a PendingChangeCategory.
            // Clearing the filtered list makes the new full list visible. The cache is rebuilt
            // because it still keys the previous nodes.
            mCategories = changeCategories.Cast<PendingChangeCategory>().ToList();
            mFilteredCategories = null;
            UpdatePositionsCache();
        }

        #region IPendingChagnesNode

        int IPendingChangesNode.GetChildrenCount()
        {
            return GetNodes().Count;
        }

        void IPendingChangesNode.SortChildren(IComparer<PendingChangeInfo> comparer)
        {
            foreach (IPendingChangesNode child in GetNodes())
            {
                child.SortChildren(comparer);
            }
        }

        void IPendingChangesNode.ApplyFilter(Filter filter, List<string> columnNames)
        {
            // An empty filter drops this node's filtered list, but it is still passed down so each
            // category can clear its own filter.
            if (filter.IsEmpty)
            {
                mFilteredCategories = null;
                UpdatePositionsCache();

                foreach (IPendingChangesNode child in mCategories)
                {
                    child.ApplyFilter(filter, columnNames);
                }

                return;
            }

            mFilteredCategories = new List<PendingChangeCategory>();

            // Each category filters itself first and is kept only if it still has children. For
            // example, of 3 categories where one has no match, the filtered list holds 2, at
            // positions 0 and 1.
            foreach (PendingChangeCategory child in mCategories)
            {
                ((IPendingChangesNode)child).ApplyFilter(filter, columnNames);

                if (child.GetChildrenCount() > 0)
                    mFilteredCategories.Add(child);
            }

            UpdatePositionsCache();
        }

        List<PendingChangeInfo> IPendingChangesNode.GetCurrentChanges()
        {
            var changes = new List<PendingChangeInfo>();

            foreach (IPendingChangesNode child in GetNodes())
            {
                changes.AddRange(child.GetCurrentChanges());
            }

            return changes;
        }

        List<ChangeInfo> IPendingChangesNode.GetDependenciesCandidates(
            List<ChangeInfo> selectedChanges, bool bExcludePrivates)
        {
            var dependenciesCandidates = new List<ChangeInfo>();

            foreach (IPendingChangesNode child in GetNodes())
            {
                dependenciesCandidates.AddRange(child.GetDependenciesCandidates(
                    selectedChanges, bExcludePrivates));
            }

            return dependenciesCandidates;
        }

        void IPendingChangesNode.GetCheckedChanges(
            bool bExcludePrivates,
            out List<ChangeInfo> changes,
            out List<ChangeInfo> dependenciesCandidates)
        {
            changes = new List<ChangeInfo>();
            dependenciesCandidates = new List<ChangeInfo>();

            foreach (IPendingChangesNode child in GetNodes())
            {
                List<ChangeInfo> checkedChanges;
                List<ChangeInfo> checkedDependenciesCanidates;

                child.GetCheckedChanges(
                    bExcludePrivates,
                    out checkedChanges,
                    out checkedDependenciesCanidates);

                changes.AddRange(checkedChanges);
                dependenciesCandidates.AddRange(checkedDependenciesCanidates);
            }
        }

        #endregion

        #region ITreeViewNode

        ITreeViewNode ITreeViewNode.GetChild(int position)
        {
            return GetNodes()[position];
        }

        int ITreeViewNode.GetChildPosition(ITreeViewNode child)
        {
            // The indexer throws KeyNotFoundException for a category that is not currently
            // visible, such as one removed by the filter.
            return mPositionsCache[child];
        }

        int ITreeViewNode.GetChildrenCount()
        {
            return GetNodes().Count;
        }

        ITreeViewNode ITreeViewNode.GetParent()
        {
            // A changelist node is a tree root, so it has no parent.
            return null;
        }

        #endregion

        #region IPlasticTreeNode

        IList<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return GetNodes().Cast<IPlasticTreeNode>().ToList();
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return GetNodes().Count;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return null;
        }

        #endregion

        #region ICheckablePlasticTreeCategoryGroup

        List<ICheckablePlasticTreeCategory> ICheckablePlasticTreeCategoryGroup.GetCurrentCategories()
        {
            return GetNodes().Cast<ICheckablePlasticTreeCategory>().ToList();
        }

        string ICheckablePlasticTreeCategoryGroup.GetHeaderText()
        {
            return mHeaderText;
        }

        int ICheckablePlasticTreeCategoryGroup.GetCheckedCategoriesCount()
        {
            // The checked counts use the full category list, not the visible one, so categories
            // hidden by a filter are counted too.
            return mCategories.Count(
                c => c.IsChecked());
        }

        int ICheckablePlasticTreeCategoryGroup.GetPartiallyCheckedCategoriesCount()
        {
            return mCategories.Count(
                c => c.IsPartiallyChecked());
        }

        void ICheckablePlasticTreeCategoryGroup.UpdateCheckedState(bool isChecked)
        {
            // Only visible categories get the new checked state; filtered-out ones keep theirs.
            foreach (ICheckablePlasticTreeCategory node in GetNodes())
                node.UpdateCheckedState(isChecked);
        }

        #endregion

        /// <summary>
        /// Maps each visible category to its index in GetNodes. It must run after every change to
        /// either list, or GetChildPosition returns stale or missing positions.
        /// </summary>
        void UpdatePositionsCache()
        {
            int position = 0;
            mPositionsCache.Clear();

            foreach (PendingChangeCategory node in GetNodes())
            {
                mPositionsCache.Add(node, position++);
            }
        }

        /// <summary>
        /// A null filtered list means no filter is active. An empty but non-null list means the
        /// filter matched nothing, so the node shows zero children.
        /// </summary>
        List<PendingChangeCategory> GetNodes()
        {
            if (mFilteredCategories != null)
                return mFilteredCategories;

            return mCategories;
        }

        List<PendingChangeCategory> mCategories;
        List<PendingChangeCategory> mFilteredCategories;

        readonly Dictionary<ITreeViewNode, int> mPositionsCache =
            new Dictionary<ITreeViewNode, int>();
        readonly string mHeaderText;
        readonly ChangeListInfo mChangelistInfo;
    }
}
