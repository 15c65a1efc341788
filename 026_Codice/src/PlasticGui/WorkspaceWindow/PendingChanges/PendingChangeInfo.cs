/*
 * Wraps one ChangeInfo as a leaf row of the pending changes tree, with a PendingChangeCategory as
 * its parent, and supplies the text shown in each column. Display values are computed on first
 * request and cached in fields, with sentinel values meaning "not yet computed". Checking a row
 * goes through the shared PendingChangesViewCheckedStateManager and then adjusts the parent
 * category's count. PendingChangeInfoComparer sorts these rows by a column name set with
 * SetupSorting, reading the same cached getters.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.WkStatus.Printers;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Client.Differences.Graphic;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangeInfo : ITreeViewNode, ICheckablePlasticTreeNode, IPlasticTreeNode, Filter.IFilterableRow
    {
        public ChangeInfo ChangeInfo { get { return mChange; } }

        public string Item { get { return GetItemString(); } }

        public string Extension { get { return GetExtension(); } }

        public string Status { get { return GetStatusString(); } }

        public string Size { get { return ChangeInfoPrinter.GetSizeString(mChange); } }

        public string DateModified { get { return GetDateModified(); } }

        public string Similarity { get { return GetSimilarity(); } }

        public string Repository { get { return GetRepositorySpec(); } }

        public PendingChangeInfo(
            string wkPath,
            PendingChangeCategory changeCategory,
            ChangeInfo changeInfo,
            PendingChangesViewCheckedStateManager checkedStateManager)
        {
            mWkPath = wkPath;
            mChangeCategory = changeCategory;
            mChange = changeInfo;
            mCheckedStateManager = checkedStateManager;
        }

        /// <summary>
        /// A free slot for callers; nothing in this class reads it.
        /// </summary>
        public object Tag;

        /// <summary>
        /// In both tree interfaces the row is a leaf: no children, null or empty child results, and
        /// its category as parent.
        /// </summary>
        int IPlasticTreeNode.GetChildrenCount()
        {
            return 0;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return mChangeCategory;
        }

        IList<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return null;
        }

        /// <summary>
        /// The parent's checked count is adjusted only when the manager's Update returns true.
        /// </summary>
        void ICheckablePlasticTreeNode.UpdateCheckedState(bool isChecked)
        {
            if (!mCheckedStateManager.Update(mChange, isChecked))
                return;

            mChangeCategory.UpdateCheckedElementsCount(isChecked);
        }

        bool ICheckablePlasticTreeNode.IsChecked()
        {
            return mCheckedStateManager.GetCheckedValue(mChange);
        }

        public ITreeViewNode GetParent()
        {
            return mChangeCategory;
        }

        public int GetChildrenCount()
        {
            return 0;
        }

        public ITreeViewNode GetChild(int position)
        {
            return null;
        }

        public int GetChildPosition(ITreeViewNode child)
        {
            return 0;
        }

        /// <summary>
        /// Compares the name against localized column titles, so callers must pass the same
        /// localized strings; an unknown name gives an empty string. The Type column is reachable
        /// here even though no property exposes it.
        /// </summary>
        public string GetColumnText(string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn))
                return GetItemString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn))
                return GetStatusString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn))
                return ChangeInfoPrinter.GetSizeString(mChange);

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ExtensionColumn))
                return GetExtension();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.TypeColumn))
                return GetTypeString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn))
                return GetDateModified();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.SimilarityColumn))
                return GetSimilarity();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn))
                return GetRepositorySpec();

            return string.Empty;
        }

        public string GetItemString()
        {
            // The cache test is IsNullOrEmpty, so an empty description is computed again on every
            // call; status, type and repository spec use the same pattern.
            if (string.IsNullOrEmpty(mItemString))
                mItemString = ChangeInfoView.GetPathDescription(mWkPath, mChange);
            
            return mItemString;
        }

        public List<ColorInsideLineTextRegion> GetMovedColors()
        {
            // Uses a separate flag rather than a null check, so a null list from GetColorsForMoved
            // is still cached.
            if (mMovedColorsCalculated)
                return mMovedColors;

            mMovedColors = ChangeInfoView.GetColorsForMoved(mWkPath, mChange);
            mMovedColorsCalculated = true;
            return mMovedColors;
        }

        /// <summary>
        /// Only clears the flag; the old list stays until the next GetMovedColors call replaces it.
        /// </summary>
        public void ResetMovedColors()
        {
            mMovedColorsCalculated = false;
        }

        public string GetStatusString()
        {
            if (string.IsNullOrEmpty(mStatusString))
                mStatusString = ChangeInfoView.GetStatusString(mChange);

            return mStatusString;
        }

        public long GetSize()
        {
            // -1 means "not computed", so a size that is itself -1 is fetched again on each call.
            if (mSize == -1)
                mSize = ChangeInfoPrinter.GetSize(mChange);

            return mSize;
        }

        public string GetTypeString()
        {
            if (string.IsNullOrEmpty(mTypeString))
                mTypeString = ChangeInfoType.GetType(mChange);

            return mTypeString;
        }

        public string GetExtension()
        {
            return mChange.GetExtension();
        }

        public DateTime GetLastWriteTime()
        {
            // DateTime.MinValue means "not computed", in the same way as mSize.
            if (mDateModified.Equals(DateTime.MinValue))
                mDateModified = ChangeInfoPrinter.GetLastWriteTime(mChange);

            return mDateModified;
        }

        public string GetRepositorySpec()
        {
            if (string.IsNullOrEmpty(mRepositorySpec))
                mRepositorySpec = mChange.RepositorySpec.ToString();

            return mRepositorySpec;
        }

        string GetDateModified()
        {
            // The second GetLastWriteTime call reads the cached value, so both parts show the same
            // time.
            return string.Format("{0} ({1})",
                Time.GetTimeAgoString(GetLastWriteTime()), GetLastWriteTime());
        }

        string GetSimilarity()
        {
            // Only locally moved changes show a similarity. SimilarityPerUnit is a fraction: 0.875
            // becomes "87.5%" and 0.5 becomes "50%" under the "#.##" format.
            if (!ChangeTypesOperator.ContainsAny(mChange.ChangeTypes, ChangeTypes.LocallyMoved))
                return string.Empty;

            return string.Format("{0:#.##}%", mChange.SimilarityPerUnit * 100);
        }

        bool mMovedColorsCalculated = false;
        long mSize = -1;
        DateTime mDateModified = DateTime.MinValue;
        string mItemString;
        List<ColorInsideLineTextRegion> mMovedColors;
        string mStatusString;
        string mTypeString;
        string mRepositorySpec;
        PendingChangesViewCheckedStateManager mCheckedStateManager;
        ChangeInfo mChange;
        PendingChangeCategory mChangeCategory;
        string mWkPath;
    }

    public class PendingChangeInfoComparer : IComparer<PendingChangeInfo>
    {
        /// <summary>
        /// Build compares text with PathHelper's path sorter; BuildWithFastTextComparer uses plain
        /// ordinal comparison instead.
        /// </summary>
        public static PendingChangeInfoComparer Build()
        {
            return new PendingChangeInfoComparer(PathHelper.GetPathSorter());
        }

        public static PendingChangeInfoComparer BuildWithFastTextComparer()
        {
            return new PendingChangeInfoComparer(StringComparer.Ordinal);
        }

        private PendingChangeInfoComparer(IComparer textComparer)
        {
            mTextComparer = textComparer;
        }

        /// <summary>
        /// Must be called before sorting: with no key, or with a key for a column not handled below
        /// such as Similarity, Compare returns 0 for every pair.
        /// </summary>
        public void SetupSorting(string key, bool bAscending)
        {
            mKey = key;
            mbAscending = bAscending;
        }

        public int Compare(PendingChangeInfo x, PendingChangeInfo y)
        {
            if (x == null || y == null)
                return x == y ? 0 : 1;

            // Keys are matched against the same localized column titles that GetColumnText uses.
            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(
                        x.GetItemString(), 
                        y.GetItemString()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(
                        x.GetStatusString(),
                        y.GetStatusString()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn))
            {
                // Sizes go through PositiveLongComparer rather than the text comparer.
                return GetReturnValue(
                    mNumericComparer.Compare(
                        x.GetSize(),
                        y.GetSize()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn))
            {
                // The arguments are swapped, so ascending order puts the most recent write first:
                // x written at 10:00 and y at 09:00 give a negative value, which places x before
                // y.
                return GetReturnValue(
                    y.GetLastWriteTime().CompareTo(x.GetLastWriteTime()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(
                        x.GetRepositorySpec(),
                        y.GetRepositorySpec()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.ExtensionColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(
                        x.GetExtension(),
                        y.GetExtension()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.TypeColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(
                        x.GetTypeString(),
                        y.GetTypeString()));
            }

            return 0;
        }

        /// <summary>
        /// Descending order negates the result, so 1 becomes -1 and the order of every pair flips.
        /// </summary>
        int GetReturnValue(int value)
        {
            if (mbAscending)
                return value;

            return -value;
        }

        string mKey;
        bool mbAscending;
        readonly IComparer mTextComparer;
        readonly IComparer mNumericComparer = new PositiveLongComparer();
    }
}
