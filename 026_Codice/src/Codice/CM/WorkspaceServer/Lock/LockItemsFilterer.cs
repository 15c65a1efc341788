/*
 * Returns a new list of the lock items whose CmPath the rule's LockedFilesFilter accepts, keeping
 * the input order; items the filter rejects are dropped.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common.Locks;

namespace Codice.CM.WorkspaceServer.Lock
{
    internal static class LockItemsFilterer
    {
        internal static List<ExtendedLockRepItem> FilterByPath(
            LockRule rule,
            ICollection<ExtendedLockRepItem> locks)
        {
            List<ExtendedLockRepItem> result = new List<ExtendedLockRepItem>();
            LockedFilesFilter filter = new LockedFilesFilter(rule.Rules);

            foreach (ExtendedLockRepItem item in locks)
            {
                if (filter.IsLockable(item.CmPath))
                    result.Add(item);
            }

            return result;
        }
    }
}
