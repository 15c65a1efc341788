/*
 * Sorts server name strings for a list view, case-insensitively with the invariant culture,
 * ascending or descending as chosen at construction.
 */
#region

using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Codice.CM.Common;

#endregion

namespace PlasticGui.WorkspaceWindow.Replication
{
    public class ServersViewComparer : IComparer<string>
    {
        #region Constructor

        public ServersViewComparer(string key, bool bAscending)
        {
            mKey = key;
            mbAscending = bAscending;
        }

        #endregion

        #region IComparer Members

        public int Compare(string x, string y)
        {
            return GetReturnValue(mTextComparer.Compare(x, y));
        }

        #endregion

        /// <summary>
        /// Negating flips the order, so a result of -1 for alpha before beta becomes 1 when
        /// descending.
        /// </summary>
        int GetReturnValue(int value)
        {
            if (mbAscending)
                return value;
            else
                return -value;
        }

        string mKey;
        bool mbAscending;

        IComparer mTextComparer = new CaseInsensitiveComparer(CultureInfo.InvariantCulture);
    }
}
