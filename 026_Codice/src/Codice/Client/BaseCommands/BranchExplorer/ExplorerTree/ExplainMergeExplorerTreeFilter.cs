/*
 * Marks every changeset of a branch explorer tree as relevant or not, so that only those a merge
 * involves stay relevant. The constructor stores the Guids, and ApplyFilter then walks all
 * changesets of the tree and overwrites each IsRelevant flag, so relevance set earlier is cleared
 * for all the others.
 */
using System;
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerTree
{
    /// <summary>
    /// Leaves relevant in the tree only the changesets a merge involves: its source, destination,
    /// interval changeset and bases.
    /// </summary>
    public class ExplainMergeExplorerTreeFilter
    {
        public ExplainMergeExplorerTreeFilter(
            BrExTree brExTree,
            MergeType mergeType,
            Guid srcCsetGuid,
            Guid dstCsetGuid,
            Guid intervalCsetGuid,
            IList baseCsetsGuids)
        {
            mBrExTree = brExTree;
            mSrcCsetGuid = srcCsetGuid;
            mDstCsetGuid = dstCsetGuid;
            mIntervalCsetGuid = intervalCsetGuid;
            mBaseCsetsGuids = baseCsetsGuids;
        }

        public void ApplyFilter()
        {
            foreach (BrExChangeset cset in mBrExTree.GetChangesetsSortedByDate())
                cset.IsRelevant = IsMergeChangeset(cset.Guid);
        }

        /// <summary>
        /// Source and destination always match. An empty interval Guid counts as no interval
        /// changeset, and a null base list matches no bases.
        /// </summary>
        bool IsMergeChangeset(Guid guid)
        {
            if (guid == mSrcCsetGuid || guid == mDstCsetGuid)
                return true;

            if (guid == mIntervalCsetGuid && mIntervalCsetGuid != Guid.Empty)
                return true;

            return mBaseCsetsGuids != null && mBaseCsetsGuids.Contains(guid);
        }

        readonly BrExTree mBrExTree;
        readonly Guid mSrcCsetGuid;
        readonly Guid mDstCsetGuid;
        readonly Guid mIntervalCsetGuid;
        readonly IList mBaseCsetsGuids;
    }
}
