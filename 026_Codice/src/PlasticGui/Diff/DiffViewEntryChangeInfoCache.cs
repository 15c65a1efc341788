/*
 * Caches the DiffViewEntry made from each ChangeInfo, so each change is adapted once by
 * DiffViewEntryChangeInfoAdapter until Clear is called.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Common;

namespace PlasticGui.Diff
{
    public class DiffViewEntryChangeInfoCache
    {
        readonly DiffViewEntryChangeInfoAdapter mAdapter;

        readonly Dictionary<ChangeInfo, DiffViewEntry> mDiffViewEntriesCache;

        public DiffViewEntryChangeInfoCache(BranchResolver brResolver)
        {
            mAdapter = new DiffViewEntryChangeInfoAdapter(brResolver);
            mDiffViewEntriesCache = new Dictionary<ChangeInfo, DiffViewEntry>();
        }

        /// <summary>
        /// The cache key is changeInfo alone: changedForMoved affects only the first call for a
        /// given change, and later calls return that first entry.
        /// </summary>
        public DiffViewEntry GetDiffViewEntry(
            ChangeInfo changeInfo,
            ChangeInfo changedForMoved)
        {
            DiffViewEntry result;

            if (mDiffViewEntriesCache.TryGetValue(changeInfo, out result))
                return result;

            result = mAdapter.Adapt(changeInfo, changedForMoved);
            mDiffViewEntriesCache.Add(changeInfo, result);

            return result;
        }

        internal void Clear()
        {
            mDiffViewEntriesCache.Clear();
        }
    }
}
