/*
 * Caches the DiffViewEntry for each pair of history revisions. The key is built from the revision
 * ids, so each pair is adapted once by DiffViewEntryHistoryRevisionAdapter until Clear is called.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Common;

namespace PlasticGui.Diff
{
    class DiffViewEntryHistoryRevisionCache
    {
        internal DiffViewEntryHistoryRevisionCache(BranchResolver brResolver)
        {
            mAdapter = new DiffViewEntryHistoryRevisionAdapter(brResolver);
            mDiffViewEntriesCache = new Dictionary<string, DiffViewEntry>();
        }

        /// <summary>
        /// Only the two revision ids form the key. The repSpec, cmPath and itemId passed on a later
        /// call for the same pair are not used, and the first call's entry is returned.
        /// </summary>
        internal DiffViewEntry GetDiffViewEntry(
            HistoryRevision leftRevision,
            HistoryRevision rightRevision,
            RepositorySpec repSpec,
            string cmPath,
            long itemId)
        {
            DiffViewEntry result;
            string pairKey = BuildHistoryRevisionPairKey(leftRevision, rightRevision);

            if (mDiffViewEntriesCache.TryGetValue(pairKey, out result))
                return result;

            result = mAdapter.Adapt(leftRevision, rightRevision, repSpec, cmPath, itemId);

            mDiffViewEntriesCache.Add(pairKey, result);

            return result;
        }

        internal void Clear()
        {
            mDiffViewEntriesCache.Clear();
        }

        /// <summary>
        /// Example: left id 12 and right id 15 give "12-15". If one side is null, the key is just
        /// the other side's id, such as "15".
        /// </summary>
        static string BuildHistoryRevisionPairKey(
            HistoryRevision left, HistoryRevision right)
        {
            if (left == null)
                return right.Id.ToString();

            if (right == null)
                return left.Id.ToString();

            return left.Id + "-" + right.Id;
        }

        readonly DiffViewEntryHistoryRevisionAdapter mAdapter;
        readonly Dictionary<string, DiffViewEntry> mDiffViewEntriesCache;
    }
}
