using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.Diff
{
    /// <summary>
    /// Orders a directory listing: directories before files, then by name, ignoring case.
    /// </summary>
    internal class ChildItemByDirAndByNameComparer : IComparer<ChildItem>
    {
        public int Compare(ChildItem x, ChildItem y)
        {
            if (x.IsDirectory != y.IsDirectory)
                return x.IsDirectory ? -1 : 1;

            return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
