/*
 * Turns a stored merge item id back into a boxed long when it is numeric, or else into a Guid.
 */
using System;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    static class MergeItemIdParser
    {
        internal static object Parse(string id)
        {
            long itemId;
            if (long.TryParse(id, out itemId))
                return itemId;

            return new Guid(id);
        }
    }
}
