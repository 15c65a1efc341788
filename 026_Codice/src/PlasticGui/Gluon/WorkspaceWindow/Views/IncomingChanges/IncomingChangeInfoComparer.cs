/*
 * Orders incoming changes by the column chosen in SetupSorting, which must be called before
 * sorting. Build uses the path-aware text sorter, while BuildWithFastTextComparer compares text
 * ordinally.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Common;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public class IncomingChangeInfoComparer : IComparer<IncomingChangeInfo>
    {
        public static IncomingChangeInfoComparer Build()
        {
            return new IncomingChangeInfoComparer(PathHelper.GetPathSorter());
        }

        public static IncomingChangeInfoComparer BuildWithFastTextComparer()
        {
            return new IncomingChangeInfoComparer(System.StringComparer.Ordinal);
        }

        IncomingChangeInfoComparer(IComparer textComparer)
        {
            // The text comparer serves the path and last-edited-by columns.
            mTextComparer = textComparer;
        }

        public void SetupSorting(string key, bool bAscending)
        {
            mKey = key;
            mbAscending = bAscending;
        }

        public int Compare(IncomingChangeInfo x, IncomingChangeInfo y)
        {
            // Two nulls compare equal; any other pair with a null returns 1, whichever side is
            // null.
            if (x == null || y == null)
                return x == y ? 0 : 1;

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn))
            {
                return GetReturnValue(mTextComparer.Compare(
                    x.GetPathString(), y.GetPathString()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.LastEditedByColumn))
            {
                return GetReturnValue(mTextComparer.Compare(
                    x.GetLastEditedBy(), y.GetLastEditedBy()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn))
            {
                // Size uses the numeric comparer, while dates use DateTime.CompareTo.
                return GetReturnValue(mNumericComparer.Compare(
                    x.GetSize(), y.GetSize()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn))
            {
                return GetReturnValue(
                    x.GetModifiedDate().CompareTo(y.GetModifiedDate()));
            }

            // Keys that match no column, including the comment column and an unset key, treat
            // every pair as equal.
            return 0;
        }

        int GetReturnValue(int value)
        {
            // Descending order negates the result, so 3 becomes -3.
            return mbAscending ? value : -value;
        }

        IComparer mNumericComparer = new PositiveLongComparer();

        string mKey;
        bool mbAscending;
        IComparer mTextComparer;
    }
}
