/*
 * Orders label rows for a table view by the column header text held in mKey. Compare casts both
 * rows to MarkerExtendedInfo and checks each localized column name in turn. It uses a
 * case-insensitive invariant-culture text comparer for names, branches and comments, a long
 * comparer for changesets, and CompareTo for dates. The creator column resolves owner names on
 * mServer during each comparison.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;

namespace PlasticGui.WorkspaceWindow.QueryViews.Labels
{
    public class LabelsViewComparer : IComparer<object>
    {
        public LabelsViewComparer(string key, string server)
        {
            mKey = key;
            mServer = server;
        }

        public int Compare(object repx, object repy)
        {
            MarkerExtendedInfo x = (MarkerExtendedInfo)repx;
            MarkerExtendedInfo y = (MarkerExtendedInfo)repy;

            if (x == null && y == null)
                return 0;

            // When exactly one row is null the result is 1, whichever side it is.
            if (x == null || y == null)
                return 1;

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
            {
                // Case is ignored, so "release" and "Release" compare equal and keep no set order
                // between them.
                return mTextComparer.Compare(x.Name, y.Name);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))
            {
                return mTextComparer.Compare(x.BranchName, y.BranchName);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
            {
                // Changesets are compared as numbers, so 9 sorts before 10.
                return mNumericComparer.Compare(x.Changeset, y.Changeset);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn))
            {
                return mTextComparer.Compare(
                    Plastic.API.GetUserName(mServer, x.Owner),
                    Plastic.API.GetUserName(mServer, y.Owner));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn))
            {
                return x.LocalTimeStamp.CompareTo(y.LocalTimeStamp);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn))
            {
                return mTextComparer.Compare(x.Comment, y.Comment);
            }

            // A key that matches no column leaves every pair equal.
            return 0;
        }

        string mKey;
        readonly string mServer;

        IComparer mTextComparer = new CaseInsensitiveComparer(
            CultureInfo.InvariantCulture);

        IComparer mNumericComparer = new PositiveLongComparer();
    }
}
