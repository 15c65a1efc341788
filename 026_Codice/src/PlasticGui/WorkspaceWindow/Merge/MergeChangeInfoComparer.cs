/*
 * Orders MergeChangeInfo rows by one sortable column. SetupSorting chooses the column by its
 * localized name and sets the direction, then Compare runs the text or numeric comparer on the
 * matching accessor and flips the sign for descending order. Build uses the path sorter and
 * BuildWithFastTextComparer uses ordinal string comparison; any key that matches no column makes
 * every pair compare equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeChangeInfoComparer : IComparer<MergeChangeInfo>
    {
        public static MergeChangeInfoComparer Build()
        {
            return new MergeChangeInfoComparer(PathHelper.GetPathSorter());
        }

        public static MergeChangeInfoComparer BuildWithFastTextComparer()
        {
            return new MergeChangeInfoComparer(StringComparer.Ordinal);
        }

        /// <summary>
        /// Used only for the size column, comparing the long values returned by GetSize.
        /// </summary>
        IComparer mNumericComparer = new PositiveLongComparer();

        MergeChangeInfoComparer(IComparer textComparer)
        {
            mTextComparer = textComparer;
        }

        /// <summary>
        /// Must run before sorting; the key has to be the localized header text, because Compare
        /// matches it against PlasticLocalization strings.
        /// </summary>
        public void SetupSorting(string key, bool bAscending)
        {
            mKey = key;
            mbAscending = bAscending;
        }

        public int Compare(MergeChangeInfo x, MergeChangeInfo y)
        {
            // Two nulls compare equal; if only one side is null the result is 1, whichever
            // argument it is.
            if (x == null || y == null)
                return x == y ? 0 : 1;

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(
                        x.GetPath(),
                        y.GetPath()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn))
            {
                return GetReturnValue(
                    mNumericComparer.Compare(
                        x.GetSize(),
                        y.GetSize()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(
                        x.GetAuthorString(),
                        y.GetAuthorString()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.DetailsColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(
                        x.GetDetailsString(),
                        y.GetDetailsString()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.ResolutionMethodColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(
                        x.GetResolutionString(),
                        y.GetResolutionString()));
            }

            return 0;
        }

        /// <summary>
        /// Ascending passes the result through unchanged and descending negates it, so for example
        /// 3 becomes -3 and x then sorts after y.
        /// </summary>
        int GetReturnValue(int value)
        {
            if (mbAscending)
                return value;

            return -value;
        }

        string mKey;
        bool mbAscending;
        IComparer mTextComparer;
    }
}
