/*
 * Caches the DiffViewEntry made from each Difference. Before an entry is cached, its right side is
 * marked as a merge type when the matching ClientDiff for the same mount reports a merge.
 * AdaptDifference asks the adapter for an already-changed entry first. If there is none, a
 * moved-and-changed difference is swapped for its changed part before it is adapted. Clear empties
 * both this cache and the adapter's state.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Differences;
using Plastic = PlasticGui.Plastic;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace PlasticGui.Diff
{
    public class DiffViewEntryClientDiffCache
    {
        List<ClientDiff> mDiffs;

        readonly DiffViewEntryClientDiffAdapter mAdapter;

        readonly Dictionary<Difference, DiffViewEntry> mDiffViewEntriesCache;

        public DiffViewEntryClientDiffCache(
            BranchResolver brResolver,
            string wkPath)
        {
            mAdapter = new DiffViewEntryClientDiffAdapter(
                brResolver, null, wkPath);
            mDiffViewEntriesCache = new Dictionary<Difference, DiffViewEntry>();
        }

        public DiffViewEntry GetDiffViewEntry(
            MountPoint mount, Difference diff)
        {
            DiffViewEntry result;

            if (mDiffViewEntriesCache.TryGetValue(diff, out result))
                return result;

            result = AdaptDifference(mount, diff);

            // Merge marking happens only once, when the entry is created. Client diffs set later
            // with SetClientDiffs do not affect entries that are already cached, unless Clear runs
            // first.
            if (IsMergedDifference(mount, diff, mDiffs))
                result.Right.SetAsMergeType();

            // The key is the original diff, even when AdaptDifference adapted the
            // changed-for-moved difference in its place.
            mDiffViewEntriesCache.Add(diff, result);

            return result;
        }

        /// <summary>
        /// Only replaces the list used for merge checks; the cache keeps its entries.
        /// </summary>
        public void SetClientDiffs(List<ClientDiff> diffs)
        {
            mDiffs = diffs;
        }

        internal void Clear()
        {
            mDiffViewEntriesCache.Clear();
            mAdapter.Clear();
        }

        internal void SetFileTypeChecker(FileTypeChecker fileTypeChecker)
        {
            mAdapter.SetFileTypeChecker(fileTypeChecker);
        }

        DiffViewEntry AdaptDifference(
            MountPoint mount, Difference diff)
        {
            // Differences with no revision, no status or a deleted status skip the changed-entry
            // lookup and are adapted directly.
            if (diff.RevInfo == null
                || diff.Status == Difference.DiffNodeStatus.None
                || diff.Status == Difference.DiffNodeStatus.Deleted)
                return mAdapter.Adapt(mount, diff);

            DiffViewEntry result = mAdapter.GetChanged(mount, diff.RevInfo);

            if (result != null)
                return result;

            if (Plastic.API.IsMovedChangedDifference(diff))
                diff = Plastic.API.GetChangedForMovedDifference(diff);

            return mAdapter.Adapt(mount, diff);
        }

        static bool IsMergedDifference(
            MountPoint mount,
            Difference diff,
            List<ClientDiff> clientDiffs)
        {
            if (clientDiffs == null)
                return false;

            // The first ClientDiff that matches both the difference and the mount decides the
            // result; if it has no ItemMerge, the answer is false.
            foreach (ClientDiff clientDiff in clientDiffs)
            {
                if (!clientDiff.Diff.Equals(diff))
                    continue;

                if (!clientDiff.Mount.Mount.Equals(mount))
                    continue;

                if (clientDiff.ItemMerge == null)
                    return false;

                return clientDiff.ItemMerge.IsMerged ||
                       clientDiff.ItemMerge.IsModifiedOnBranch ||
                       clientDiff.ItemMerge.IsReplaced;
            }

            return false;
        }
    }
}
