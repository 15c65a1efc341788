/*
 * Orders attribute rows in a query view by the column whose caption is held in the key: names and
 * comments compare case-insensitively under the invariant culture, owners compare by the user
 * names resolved on the stored server, and creation dates compare by local timestamp. A key that
 * matches none of the four captions makes every pair compare equal, so a sort leaves no defined
 * order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Attributes
{
    public class AttributesViewComparer : IComparer<object>
    {
        public AttributesViewComparer(string key, string server)
        {
            mKey = key;
            mServer = server;
        }

        public int Compare(object repx, object repy)
        {
            AttributeInfo x = (AttributeInfo)repx;
            AttributeInfo y = (AttributeInfo)repy;

            if ((x == null) && (y == null))
                return 0;

            // When exactly one side is null the result is 1, whichever side that is.
            if ((x == null) || (y == null))
                return 1;

            // The key is matched against the localized caption text, so it must be the caption as
            // shown in the current language.
            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
            {
                return mTextComparer.Compare(
                    x.Name, y.Name);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn))
            {
                // Both owners are resolved to user names on every call, so sorting by this column
                // queries the API twice per comparison.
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
                return mTextComparer.Compare(
                    x.Comment, y.Comment);
            }

            return 0;
        }

        string mKey;
        readonly string mServer;
        IComparer mTextComparer = new CaseInsensitiveComparer(
            CultureInfo.InvariantCulture);
    }
}
