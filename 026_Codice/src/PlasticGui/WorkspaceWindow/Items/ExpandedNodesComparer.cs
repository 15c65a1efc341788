/*
 * Orders expanded tree nodes for a column sort by handing each pair to the node's comparison
 * method for that column. The column is chosen by matching the key against localized column header
 * strings, so the key must be the header text in the current language. Text columns share a
 * case-insensitive, culture-invariant comparer, size uses a numeric comparer, and the modification
 * date needs neither.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Codice.CM.Common;
using PlasticGui;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class ExpandedNodesComparer : IComparer<ExpandedTreeNode>
    {
        private readonly string mKey;
        private readonly WorkspaceInfo mWorkspaceInfo;
        private readonly LockStatusCache mLockStatusCache;

        /// <summary>
        /// Both comparers are created once per instance and reused for every comparison.
        /// </summary>
        private System.Collections.IComparer mTextComparer = new CaseInsensitiveComparer(CultureInfo.InvariantCulture);
        private System.Collections.IComparer mNumericComparer = new PositiveLongComparer();

        public ExpandedNodesComparer(WorkspaceInfo wkInfo, string key, LockStatusCache lockStatusCache)
        {
            mKey = key;
            mWorkspaceInfo = wkInfo;
            mLockStatusCache = lockStatusCache;
        }

        public int Compare(ExpandedTreeNode x, ExpandedTreeNode y)
        {
            if (x == null && y == null)
                return 0;
            if (x == null || y == null)
                return 1;

            // Each check fetches the localized header again and compares it with mKey in the order
            // listed; the first header that matches decides the comparison.
            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn))
            {
                return x.CompareItem(mTextComparer, y);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn))
            {
                // Status is the only column that also needs the workspace and the lock status
                // cache given to the constructor.
                return x.CompareStatus(mWorkspaceInfo, mTextComparer, y, mLockStatusCache);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn))
                return x.CompareSize(mNumericComparer, y);

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.TypeColumn))
                return x.CompareNodeType(mTextComparer, y);

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))
                return x.CompareBranchName(mTextComparer, y);

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
                return x.CompareChangeset(mTextComparer, y);

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn))
                return x.CompareOwner(mTextComparer, y);

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn))
                return x.CompareTimeStampUtc(y);

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn))
                return x.CompareRepository(mTextComparer, y);

            // With an unrecognized key, every pair compares equal.
            return 0;
        }
    }
}
