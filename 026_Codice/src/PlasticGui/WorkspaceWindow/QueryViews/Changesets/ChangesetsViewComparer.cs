/*
 * Orders changeset rows for a table view by whichever column header text is held in mKey. Compare
 * casts both rows to ChangesetExtendedInfo and checks mKey against each localized column name in
 * turn, stopping at the first match. Each column uses a case-insensitive invariant-culture text
 * comparer, a long comparer, or the value's own CompareTo. The creator column resolves owner names
 * through the server on every comparison.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public class ChangesetsViewComparer : IComparer<object>
    {
        public ChangesetsViewComparer(
            string key, 
            string server)
        {
            mKey = key;
            mServer = server;
        }

        public int Compare(object repx, object repy)
        {
            // Both casts throw InvalidCastException for rows that are not ChangesetExtendedInfo;
            // null passes through as null.
            ChangesetExtendedInfo x = (ChangesetExtendedInfo)repx;
            ChangesetExtendedInfo y = (ChangesetExtendedInfo)repy;

            if (x == null && y == null)
                return 0;

            // When exactly one side is null the result is 1, whichever side it is.
            if (x == null || y == null)
                return 1;

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
            {
                // Ids are compared as numbers, so changeset 9 sorts before 10, which plain text
                // order would reverse.
                return mNumericComparer.Compare(
                    x.ChangesetId, y.ChangesetId);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))
            {
                return mTextComparer.Compare(
                    x.BranchName, y.BranchName);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn))
            {
                // User names are looked up on mServer for both rows on every comparison, so
                // sorting n rows makes on the order of n log n lookups.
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

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.GuidColumn))
            {
                return x.GUID.CompareTo(y.GUID);
            }

            // A key that matches no column leaves every pair equal, so the rows are not reordered
            // by key.
            return 0;
        }

        string mKey;
        readonly string mServer;

        IComparer mTextComparer = new CaseInsensitiveComparer(
            CultureInfo.InvariantCulture);

        IComparer mNumericComparer = new PositiveLongComparer();
    }
}
