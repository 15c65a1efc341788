/*
 * Holds a built branch explorer tree, made by BrExTreeBuilder either from server data or from
 * deserialized collections. The constructor keeps the collections it is given without copying
 * them, and the getters hand the same instances back. Changes a caller makes to a returned list
 * therefore show in the tree.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.BranchExplorer.ExplorerData;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerTree
{
    /// <summary>
    /// The branches, changesets, labels and links of one repository, as the branch explorer
    /// draws them; branches and changesets are indexed by Guid.
    /// </summary>
    public class BrExTree
    {
        public BrExTree(
            RepositoryInfo mainRepInfo,
            SortedList<Guid, BrExBranch> indexedBranches,
            Dictionary<Guid, BrExChangeset> indexedChangesets,
            List<BrExChangeset> changesetsSortedByDate,
            List<BrExLabel> labels,
            List<BrExLink> links)
        {
            mMainRepInfo = mainRepInfo;
            mIndexedBranches = indexedBranches;
            mIndexedChangesets = indexedChangesets;
            mChangesetsSortedByDate = changesetsSortedByDate;
            mLabels = labels;
            mLinks = links;
        }

        public RepositoryInfo GetMainRepInfo()
        {
            return mMainRepInfo;
        }

        public int GetChangesetCount()
        {
            return mIndexedChangesets.Count;
        }

        public IList<BrExBranch> GetBranches()
        {
            // The Values of a SortedList come in key order, so branches are listed by Guid, not by
            // name or date. The list is read-only and follows later changes to the index.
            return mIndexedBranches.Values;
        }

        public BrExChangeset GetChangeset(Guid guid)
        {
            BrExChangeset result;
            // TryGetValue leaves result null for a Guid not in the index, so an unknown Guid gives
            // null rather than an exception.
            mIndexedChangesets.TryGetValue(guid, out result);
            return result;
        }

        public List<BrExChangeset> GetChangesetsSortedByDate()
        {
            return mChangesetsSortedByDate;
        }

        public List<BrExLabel> GetLabels()
        {
            return mLabels;
        }

        public List<BrExLink> GetLinks()
        {
            return mLinks;
        }

        public void ObtainIndexesForSerialization(
            out SortedList<Guid, BrExBranch> indexedBranches,
            out Dictionary<Guid, BrExChangeset> indexedChangesets)
        {
            // Hands out the tree's own indexes, the same shapes BuildFromSerializedData takes
            // back, so a tree can be serialized and rebuilt from them.
            indexedBranches = mIndexedBranches;
            indexedChangesets = mIndexedChangesets;
        }

        readonly RepositoryInfo mMainRepInfo;
        readonly SortedList<Guid, BrExBranch> mIndexedBranches;
        readonly Dictionary<Guid, BrExChangeset> mIndexedChangesets;
        readonly List<BrExChangeset> mChangesetsSortedByDate;
        readonly List<BrExLabel> mLabels;
        readonly List<BrExLink> mLinks;
    }
}
