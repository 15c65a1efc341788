/*
 * Orders changes by path using PathHelper's sorter, placing null entries before any non-null one
 * and treating two nulls as equal.
 */
using System.Collections.Generic;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    class ChangePathComparer : IComparer<ChangeInfo>
    {
        public int Compare(ChangeInfo x, ChangeInfo y)
        {
            if (x == null)
                return y == null ? 0 : -1;

            if (y == null)
                return 1;

            return PathHelper.GetPathSorter().Compare(x.Path, y.Path);
        }
    }
}
