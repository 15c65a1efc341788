/*
 * Orders history entries for one column of the history view. The sort key is compared against the
 * localized column titles, so it must be the displayed title and not an internal name. Changeset
 * values are read from the column text and compared as numbers, branch, comment and author columns
 * as case-insensitive text, the creation date by timestamp, and size only for HistoryRevision
 * entries. A key that matches no column makes every pair equal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.History
{
    public class HistoryViewComparer : IComparer<RepObjectInfo>
    {
        public HistoryViewComparer(
            string wkClientPath,
            RepositorySpec repSpec,
            string key)
        {
            mWkClientPath = wkClientPath;
            mRepSpec = repSpec;

            mKey = key;
        }

        public int Compare(RepObjectInfo x, RepObjectInfo y)
        {
            // Two nulls are equal; a single null returns 1 whichever side it is on.
            if (x == null && y == null)
                return 0;

            if (x == null || y == null)
                return 1;

            if (mKey == PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetColumn))
            {
                // Parsing the column text to long makes changeset 9 come before 10, where a text
                // comparison would put "10" first.
                return mNumericComparer.Compare(
                    System.Convert.ToInt64(HistoryInfoView.GetColumnText(
                        mWkClientPath, mRepSpec, x, mKey)),
                    System.Convert.ToInt64(HistoryInfoView.GetColumnText(
                        mWkClientPath, mRepSpec, y, mKey)));
            }
            if (mKey == PlasticLocalization.GetString(
                PlasticLocalization.Name.BranchColumn) ||
                mKey == PlasticLocalization.GetString(
                    PlasticLocalization.Name.CommentColumn) ||
                mKey == PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreatedByColumn))
            {
                // Uses the invariant culture, so "alice" and "Alice" compare equal on any system
                // locale.
                return mTextComparer.Compare(
                    HistoryInfoView.GetColumnText(
                        mWkClientPath, mRepSpec, x, mKey),
                    HistoryInfoView.GetColumnText(
                        mWkClientPath, mRepSpec, y, mKey));
            }
            if (mKey == PlasticLocalization.GetString(
                        PlasticLocalization.Name.CreationDateColumn))
            {
                return x.LocalTimeStamp.CompareTo(y.LocalTimeStamp);
            }
            if (mKey == PlasticLocalization.GetString(
                        PlasticLocalization.Name.SizeColumn))
            {
                // Entries that are not HistoryRevision have no size; they sort before every
                // HistoryRevision and equal to each other.
                if (!(x is HistoryRevision) && !(y is HistoryRevision))
                    return 0;

                if (!(x is HistoryRevision))
                    return -1;

                if (!(y is HistoryRevision))
                    return 1;

                return mNumericComparer.Compare(
                    ((HistoryRevision)x).Size,
                    ((HistoryRevision)y).Size);
            }
            return 0;
        }

        readonly IComparer mTextComparer = new CaseInsensitiveComparer(
            CultureInfo.InvariantCulture);
        readonly IComparer mNumericComparer = new PositiveLongComparer();

        readonly string mWkClientPath;
        readonly RepositorySpec mRepSpec;

        string mKey;
    }
}
