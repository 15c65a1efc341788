/*
 * Orders ClientDiffInfo rows for a sortable list. Initialize stores a column title and a
 * direction, and Compare matches that title against the localized column names to pick the path,
 * creator, modification date or repository as the sort value. Text values are compared
 * case-insensitively under the invariant culture, and GetReturnValue negates each result when
 * descending order is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace PlasticGui.WorkspaceWindow.Diff
{
    internal class ClientDiffInfoComparer : IComparer<ClientDiffInfo>
    {
        internal void Initialize(
            string key,
            bool bAscending)
        {
            mKey = key;
            mbAscending = bAscending;
        }

        public int Compare(
            ClientDiffInfo x,
            ClientDiffInfo y)
        {
            if (x == null || y == null)
                return x == y ? 0 : 1;

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn))
            {
                return GetReturnValue(
                          mTextComparer.Compare(x.GetPathString(), y.GetPathString()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn))
            {
                return GetReturnValue(
                          mTextComparer.Compare(x.GetUserName(), y.GetUserName()));
            }

            // The date branch compares y to x rather than x to y, so with ascending set the newest
            // revision sorts first and descending puts the oldest first.
            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn))
            {
                return GetReturnValue(
                          y.GetLocalRevisionDateTime().CompareTo(
                              x.GetLocalRevisionDateTime()));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(x.GetRepositorySpec(), y.GetRepositorySpec()));
            }

            // A key that matches no known column makes every non-null pair compare equal, so no
            // reordering is requested.
            return 0;
        }

        int GetReturnValue(int value)
        {
            if (mbAscending)
                return value;

            return -value;
        }

        string mKey;
        bool mbAscending;

        IComparer mTextComparer = new CaseInsensitiveComparer(
            CultureInfo.InvariantCulture);
    }
}
