/*
 * Unlocks items by numeric id, grouped by repository spec. For each spec, it resolves the
 * repository, gets the item handler for that repository's server, and sends one EditLockedItems
 * request with all of that repository's ids. bRemoveLock selects Remove; otherwise the locks are
 * released.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public static class SmartUnlock
    {
        public static void Unlock(
            Dictionary<RepositorySpec, List<long>> itemsToUnlock,
            bool bRemoveLock)
        {
            EditLockType unlockType = bRemoveLock ? EditLockType.Remove : EditLockType.Release;

            foreach (KeyValuePair<RepositorySpec, List<long>> pair in itemsToUnlock)
            {
                RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(pair.Key);
                // An unknown repository throws, but requests already sent for earlier repositories
                // stay applied.
                if (repInfo == null)
                    throw new CmException("REP_NOT_FOUND", pair.Key);

                Codice.CM.Interfaces.IItemHandler itemHandler =
                    CmConnection.Get().GetItemHandler(repInfo.Server);

                itemHandler.EditLockedItems(repInfo.Id, -1, BuildLockRepItemsFromIds(pair.Value), unlockType);
            }
        }

        static LockRepItem[] BuildLockRepItemsFromIds(List<long> itemIds)
        {
            LockRepItem[] lockRepItems = new LockRepItem[itemIds.Count];
            for (int i = 0; i < itemIds.Count; i++)
                lockRepItems[i] = new LockRepItem(itemIds[i], string.Empty);
            return lockRepItems;
        }
    }
}
