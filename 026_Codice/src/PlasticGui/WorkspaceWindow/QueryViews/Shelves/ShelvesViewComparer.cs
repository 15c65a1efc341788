/*
 * Orders shelve rows, which arrive as ChangesetInfo objects, for a list view by the column whose
 * localized header text was given as key. Each Compare call matches that key against the localized
 * names of the name, comment, creation date, created by and GUID columns, then compares the
 * matching field. Text fields compare case-insensitively with the invariant culture.
 */
#region

using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Codice.CM.Common;

#endregion

namespace PlasticGui.WorkspaceWindow.QueryViews.Shelves
{
    public class ShelvesViewComparer : IComparer<object>
    {
        readonly string mServer;

        string mKey;

        IComparer mTextComparer = new CaseInsensitiveComparer(CultureInfo.InvariantCulture);
        IComparer mNumericComparer = new PositiveLongComparer();

    #region Constructor

        public ShelvesViewComparer(string key, string server)
        {
            mKey = key;
            mServer = server;
        }

        #endregion

    #region IComparer Members

        public int Compare(object repx, object repy)
        {
            ChangesetInfo objectx = (ChangesetInfo)repx;
            ChangesetInfo objecty = (ChangesetInfo)repy;

            if (objectx == null && objecty == null)
                return 0;

            // If exactly one argument is null the result is 1, whichever argument it is; two nulls
            // count as equal.
            if (objectx == null || objecty == null)
                return 1;

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
            {
                // Absolute ids are compared, so ids -3 and 7 compare as 3 and 7, and -5 equals 5.
                return mNumericComparer.Compare(
                    System.Math.Abs(objectx.ChangesetId),
                    System.Math.Abs(objecty.ChangesetId));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn))
            {
                return mTextComparer.Compare(
                    objectx.Comment,
                    objecty.Comment);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn))
            {
                return objectx.LocalTimeStamp.CompareTo(
                    objecty.LocalTimeStamp);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn))
            {
                // Both owners are resolved to user names on mServer on every comparison, so
                // sorting by this column makes two lookups per comparison.
                return mTextComparer.Compare(
                    Plastic.API.GetUserName(mServer, objectx.Owner),
                    Plastic.API.GetUserName(mServer, objecty.Owner));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.GuidColumn))
            {
                return objectx.GUID.CompareTo(objecty.GUID);
            }

            // A key that matches none of the columns leaves every pair equal.
            return 0;
        }

    #endregion
    }
}
