/*
 * Answers whether a configuration tree node is a fully checked directory, using the list passed to
 * the constructor. On the first query the list becomes a two-level lookup from mount point id to
 * the set of item ids under that mount. Later queries are two dictionary lookups: an unknown mount
 * or item gives false.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;

namespace Codice.Client.GameUI.Update
{
    internal class FullyCheckedDirectoriesCache
    {
        internal FullyCheckedDirectoriesCache(List<FullyCheckedDirectory> fullyCheckedDirs)
        {
            mFullyCheckedDirs = fullyCheckedDirs;
        }

        internal bool IsFullyCheckedDirectory(ConfigurationTreeNode node)
        {
            // Built once: changes made to the stored list after the first query are not seen.
            if (mFullyCheckedCache == null)
                mFullyCheckedCache = BuildFullyCheckedCache(mFullyCheckedDirs);

            Dictionary<long, object> fullyCheckedItems;

            if (!mFullyCheckedCache.TryGetValue(node.Mount.Id, out fullyCheckedItems))
                return false;

            return fullyCheckedItems.ContainsKey(node.RevInfo.ItemId);
        }

        static Dictionary<MountPointId, Dictionary<long, object>> BuildFullyCheckedCache(
            List<FullyCheckedDirectory> fullyCheckedDirs)
        {
            Dictionary<MountPointId, Dictionary<long, object>> cache =
                new Dictionary<MountPointId, Dictionary<long, object>>();

            // A null list gives an empty cache, so every query returns false.
            if (fullyCheckedDirs == null)
                return cache;

            foreach (FullyCheckedDirectory fullyChecked in fullyCheckedDirs)
            {
                Dictionary<long, object> items;

                if (!cache.TryGetValue(fullyChecked.MountId, out items))
                {
                    items = new Dictionary<long, object>();
                    cache.Add(fullyChecked.MountId, items);
                }

                // The indexer, unlike Add, lets a repeated mount and item pair overwrite instead
                // of throw; the value is null because only the keys are used.
                items[fullyChecked.ItemId] = null;
            }

            return cache;
        }

        List<FullyCheckedDirectory> mFullyCheckedDirs;

        Dictionary<MountPointId, Dictionary<long, object>> mFullyCheckedCache;
    }
}
