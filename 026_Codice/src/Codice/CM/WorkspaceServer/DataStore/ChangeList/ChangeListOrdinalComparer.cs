/*
 * Orders change list store entries by change list name with an ordinal, case-insensitive
 * comparison, returning 0 when both entries, both infos or both names are null.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.CM.WorkspaceServer.DataStore.ChangeList
{
    internal class ChangeListOrdinalComparer : IComparer<ChangeListStoreInfo>
    {
        public ChangeListOrdinalComparer()
        {
        }

        public int Compare(ChangeListStoreInfo x, ChangeListStoreInfo y)
        {
            if (x == null && y == null)
                return 0;

            if (x.ChangeListInfo == null && y.ChangeListInfo == null)
                return 0;

            if (x.ChangeListInfo.Name == null && y.ChangeListInfo.Name == null)
                return 0;

            // OrdinalIgnoreCase compares character codes without culture rules, so "abc" and "ABC"
            // give 0 and "a" sorts before "b".
            return string.Compare(x.ChangeListInfo.Name, y.ChangeListInfo.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
