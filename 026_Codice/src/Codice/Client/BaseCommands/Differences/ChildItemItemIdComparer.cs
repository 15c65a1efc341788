using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Differences
{
    /// <summary>
    /// Orders directory children by their item id, as the directory listings are sorted.
    /// </summary>
    internal class ChildItemItemIdComparer : IComparer<ChildItem>
    {
        public int Compare(ChildItem x, ChildItem y)
        {
            return x.FileItemId.CompareTo(y.FileItemId);
        }
    }
}
