/*
 * Orders code review rows for a table view by the column header text held in mKey. Compare casts
 * both rows to ReviewInfo and tries each localized column name in turn. Text columns use a
 * case-insensitive invariant-culture comparer, and reviewer and creator names are first resolved
 * on the server. Status sorts by numeric id and then by title.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;

namespace PlasticGui.WorkspaceWindow.QueryViews.CodeReviews
{
    public class CodeReviewsViewComparer : IComparer<object>
    {
        public CodeReviewsViewComparer(
            string key,
            string server)
        {
            mKey = key;
            mServer = server;
        }

        public int Compare(object repx, object repy)
        {
            ReviewInfo x = (ReviewInfo)repx;
            ReviewInfo y = (ReviewInfo)repy;

            if (x == null && y == null)
                return 0;

            // When exactly one row is null the result is 1, whichever side it is.
            if (x == null || y == null)
                return 1;

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.ReviewTitleColumn))
            {
                return mTextComparer.Compare(x.Title, y.Title);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusColumn))
            {
                return CompareStatusId(x, y);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.ReviewReviewerColumn))
            {
                // The reviewer column sorts by the Assignee's user name as resolved on mServer,
                // fetched for both rows on every comparison.
                return mTextComparer.Compare(
                    Plastic.API.GetUserName(mServer, x.Assignee),
                    Plastic.API.GetUserName(mServer, y.Assignee));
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

            // A key that matches no column makes every pair equal.
            return 0;
        }

        /// <summary>
        /// Orders reviews by StatusId and breaks ties by title. For example, ids 1 and 2 give -1,
        /// while equal ids with titles "alpha" and "Beta" give a negative result because case is
        /// ignored.
        /// </summary>
        int CompareStatusId(ReviewInfo x, ReviewInfo y)
        {
            if (x.StatusId < y.StatusId)
                return -1;

            if (x.StatusId > y.StatusId)
                return 1;

            return mTextComparer.Compare(x.Title, y.Title);
        }

        string mKey;
        readonly string mServer;

        IComparer mTextComparer = new CaseInsensitiveComparer(
            CultureInfo.InvariantCulture);
    }
}
