/*
 * Orders workspace entries by the column whose localized header was given as the key. Text is
 * compared case-insensitively under the invariant culture, and the result is negated for
 * descending order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace PlasticGui.SwitcherWindow.Workspaces
{
    public class WorkspacesViewComparer : IComparer<WorkspaceGuiEntry>
    {
        public WorkspacesViewComparer(string key, bool bAscending)
        {
            mKey = key;
            mbAscending = bAscending;
        }

        public int Compare(WorkspaceGuiEntry x, WorkspaceGuiEntry y)
        {
            if (x == null || y == null)
                return x == y ? 0 : 1;

            if (x.Info == null || y.Info == null)
                return x.Info == y.Info ? 0 : 1;

            // Each header is fetched from localization on every comparison, and a key that matches
            // no header gives 0, leaving the order to the sort.
            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(x.Info.Name, y.Info.Name));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(x.Info.ClientPath, y.Info.ClientPath));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.LocationColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(x.Location, y.Location));
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn))
            {
                return GetReturnValue(
                    mTextComparer.Compare(x.RepSpec, y.RepSpec));
            }

            return 0;
        }

        int GetReturnValue(int value)
        {
            // For example, comparing "alpha" with "Beta" gives a negative value when ascending and
            // a positive one when descending.
            return mbAscending ? value : -value;
        }

        string mKey;
        /// <summary>
        /// The invariant culture keeps the ordering independent of the current locale.
        /// </summary>
        IComparer mTextComparer = new CaseInsensitiveComparer(CultureInfo.InvariantCulture);
        bool mbAscending;
    }
}
