/*
 * Orders pending merge links for a sortable list: only the merge-link description column sorts, by
 * link text compared case-insensitively under the invariant culture, and descending order negates
 * the result; any other column leaves items equal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingMergeLinksComparer : IComparer<MountPendingMergeLink>
    {
        string mKey;
        bool mbAscending;
        IComparer mTextComparer = new CaseInsensitiveComparer(CultureInfo.InvariantCulture);

        public PendingMergeLinksComparer(string key, bool bAscending)
        {
            mKey = key;
            mbAscending = bAscending;
        }

        public int Compare(MountPendingMergeLink x, MountPendingMergeLink y)
        {
            // Both null gives 0; just one null gives 1 whichever side it is on.
            if (x == null || y == null)
                return x == y ? 0 : 1;

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.MergeLinkDescriptionColumn))
            {
                return GetReturnValue(mTextComparer.Compare(
                        x.GetPendingMergeLinkText(),
                        y.GetPendingMergeLinkText()));
            }

            return 0;
        }

        int GetReturnValue(int value)
        {
            if (mbAscending)
                return value;

            return -value;
        }
    }
}
