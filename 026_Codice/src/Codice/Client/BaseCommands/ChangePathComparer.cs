/*
 * Orders ChangeInfo entries by path with the sorter from PathHelper, and places a null entry
 * before any non-null one.
 */
using System.Collections.Generic;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal class ChangePathComparer : IComparer<ChangeInfo>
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
