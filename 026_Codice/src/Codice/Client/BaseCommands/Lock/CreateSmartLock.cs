/*
 * Asks the server that owns a repository to lock a set of items on one branch. Each item id is
 * wrapped in an extended lock entry, and all entries are sent in one call with custom-creation
 * options.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

using System.Linq;

namespace Codice.Client.BaseCommands.Lock
{
    internal static class CreateSmartLock
    {
        internal static void Create(RepositoryInfo repInfo, List<long> itemId, long branchId)
        {
            ExtendedLockRepSource extendedLockRepSource = new ExtendedLockRepSource();
            extendedLockRepSource.BranchId = branchId;
            extendedLockRepSource.WorkspaceName = string.Empty;
            // Each item gets -1 for both numeric fields and an empty string, and the workspace
            // name is left empty.
            extendedLockRepSource.LockItems = (from i in itemId select new ExtendedLockRepItem(i, -1, -1, string.Empty)).ToArray();
            CmConnection.Get().GetItemHandler(repInfo.Server).LockExtendedItems(
                repInfo.Id,
                extendedLockRepSource,
                LockOptions.CustomCreation);
        }
    }
}
