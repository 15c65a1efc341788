/*
 * Holds the diffs of one change type as ClientDiffInfo leaves under an optional parent. A filter
 * yields mFilteredDiffs, which every accessor then reads through GetCurrentDiffs in place of
 * mDiffs. mDiffsHash maps each visible diff to its index, and UpdateHash rebuilds it after each
 * sort or filter. GetChildPosition reads positions from that map.
 */
using Codice.CM.Common;
using Codice.Utils;
using System.Collections.Generic;
using System.Linq;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class ChangeCategory : IDiffCategory, ITreeViewNode, IPlasticTreeNode
    {
        public ChangeCategoryType Type { get { return mType; } }
        public string CategoryName { get { return mCategoryName; } }

        List<ClientDiffInfo> mDiffs;
        List<ClientDiffInfo> mFilteredDiffs;
        /// <summary>
        /// Keyed by ClientDiffInfo reference, since that class does not override Equals; diffs
        /// added or removed after the last sort or filter are not reflected here.
        /// </summary>
        Dictionary<ClientDiffInfo, int> mDiffsHash;

        readonly string mCategoryName;
        readonly ChangeCategoryType mType;

        readonly ITreeViewNode mParent;

        /// <summary>
        /// Leaves the parent null, so GetParent returns null.
        /// </summary>
        public ChangeCategory(
            string categoryName,
            ChangeCategoryType type)
            : this(null, categoryName, type)
        {
        }

        public ChangeCategory(
            ITreeViewNode parent,
            string categoryName,
            ChangeCategoryType type)
        {
            mParent = parent;

            mCategoryName = categoryName;
            mType = type;
            mDiffs = new List<ClientDiffInfo>();
            mFilteredDiffs = null;
            mDiffsHash = new Dictionary<ClientDiffInfo, int>();
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return GetChildrenCount();
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            // The parent that CategoryGroup passes implements IPlasticTreeNode; any parent that
            // does not makes this cast throw.
            return (IPlasticTreeNode)mParent;
        }

        IList<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return GetCurrentDiffs().Cast<IPlasticTreeNode>().ToList();
        }

        public ITreeViewNode GetParent()
        {
            return mParent;
        }

        public int GetChildrenCount()
        {
            return GetCurrentDiffs().Count;
        }

        public ITreeViewNode GetChild(int position)
        {
            return GetCurrentDiffs()[position];
        }

        public int GetChildPosition(ITreeViewNode child)
        {
            // Throws KeyNotFoundException for a diff that is not in the index, such as one outside
            // the current filter.
            return mDiffsHash[(ClientDiffInfo)child];
        }

        public void AddDiffViewEntry(DiffViewEntry diffViewEntry)
        {
            mDiffs.Add(new ClientDiffInfo(this, new DiffWithMount(
                diffViewEntry.MountPointWithPath, diffViewEntry.Difference)));
        }

        /// <summary>
        /// Like AddDiffViewEntry, for a difference and its mount given apart.
        /// </summary>
        public void AddDiff(
            Codice.Client.Commands.MountPointWithPath mount,
            Codice.CM.Common.Merge.Difference diff)
        {
            mDiffs.Add(new ClientDiffInfo(this, new DiffWithMount(mount, diff)));
        }

        public void SortChildren(IComparer<ClientDiffInfo> comparer)
        {
            // While a filter is active, this sorts only the filtered list and leaves mDiffs in its
            // old order.
            GetCurrentDiffs().Sort(comparer);

            UpdateHash();
        }

        public void ApplyFilter(Filter filter, List<string> columnNames)
        {
            if (filter.IsEmpty)
            {
                mFilteredDiffs = null;
                UpdateHash();
                return;
            }

            // Built in mDiffs order, so matches keep their relative order.
            mFilteredDiffs = new List<ClientDiffInfo>();
            foreach (ClientDiffInfo diff in mDiffs)
            {
                if (filter.IsMatch(diff, columnNames))
                    mFilteredDiffs.Add(diff);
            }

            UpdateHash();
        }

        /// <summary>
        /// A count of 2 formats the plural header with the name and 2, while exactly 1 uses the
        /// singular header.
        /// </summary>
        public string GetHeaderText()
        {
            string headerSingular = PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffCategoryHeaderSingular);
            string headerPlural = PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffCategoryHeaderPlural);

            int count = GetCurrentDiffs().Count;
            return (count == 1) ?
                string.Format(headerSingular, mCategoryName) :
                string.Format(headerPlural, mCategoryName, count);
        }

        /// <summary>
        /// The index is into mDiffs; the filtered list and mDiffsHash stay as they were.
        /// </summary>
        public void RemoveDiffAt(int index)
        {
            mDiffs.RemoveAt(index);
        }

        List<ClientDiffInfo> GetCurrentDiffs()
        {
            if (mFilteredDiffs != null)
                return mFilteredDiffs;

            return mDiffs;
        }

        void UpdateHash()
        {
            int count = 0;
            mDiffsHash.Clear();

            foreach (ClientDiffInfo diff in GetCurrentDiffs())
            {
                // Each diff gets its index in the visible list; if the same diff appears twice,
                // Add throws.
                mDiffsHash.Add(diff, count++);
            }
        }
    }
}
