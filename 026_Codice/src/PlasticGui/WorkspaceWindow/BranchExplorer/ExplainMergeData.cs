/*
 * Describes a merge for display in the Branch Explorer, with one RepositoryExplainMergeData per
 * repository involved. Each entry keeps the merge type and the source, destination, interval and
 * base changeset numbers taken from the merge source and result. ExplainMergeData collects these
 * entries and reports the largest base count among them. BuildFilter resolves the changeset
 * numbers to GUIDs through Plastic.API the first time it runs and caches them. It then builds an
 * ExplainMergeExplorerTreeFilter over a given BrExTree.
 */
using System.Collections.Generic;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public class ExplainMergeData
    {
        public List<RepositoryExplainMergeData> RepositoryExplainMergeDataList = new List<RepositoryExplainMergeData>();

        /// <summary>
        /// Treats a null list the same as an empty one.
        /// </summary>
        public bool IsEmpty()
        {
            return RepositoryExplainMergeDataList == null || RepositoryExplainMergeDataList.Count == 0;
        }

        /// <summary>
        /// Returns 0 when there are no entries. For example, repositories with 1 and 3 base
        /// changesets give 3.
        /// </summary>
        public int GetMaxNumberOfBases()
        {
            int maxNumberOfBases = 0;

            foreach (RepositoryExplainMergeData repData in RepositoryExplainMergeDataList)
            {
                if (repData.BaseCsets.Count > maxNumberOfBases)
                    maxNumberOfBases = repData.BaseCsets.Count;
            }

            return maxNumberOfBases;
        }
    }

    public class RepositoryExplainMergeData
    {
        public RepositorySpec RepSpec { get { return mRepSpec; } }
        public long SrcCset { get { return mSrcCset; } }
        public long DstCset { get { return mDstCset; } }
        public List<long> BaseCsets { get { return mBaseCsets; } }

        public RepositoryExplainMergeData(
            MergeSource mergeSource, MergeResult mergeResult)
        {
            mRepSpec = mergeSource.repInfo.GetRepSpec();
            mMergeType = Codice.CM.Common.Merge.MergeTypeTranslator.GetMergeType(mergeSource);

            mBaseCsets = new List<long>();

            // Null ancestor ids leave the base list empty instead of null, so BaseCsets.Count is
            // always safe.
            if (mergeResult.AncestorCsetIds != null)
                mBaseCsets.AddRange(mergeResult.AncestorCsetIds);

            mSrcCset = mergeSource.srcCsetId;
            mDstCset = mergeSource.dstCsetId;
            // The interval changeset comes from the merge source's ancestor id. It is separate
            // from the result's list of base changesets.
            mIntervalCset = mergeSource.ancestorCsetId;
        }

        /// <summary>
        /// The first call resolves the changeset GUIDs through the server; later calls reuse the
        /// cached values.
        /// </summary>
        internal ExplainMergeExplorerTreeFilter BuildFilter(BrExTree brExTree)
        {
            CalculateGuids();

            return new ExplainMergeExplorerTreeFilter(
                brExTree,
                mMergeType,
                mSrcCsetGuid,
                mDstCsetGuid,
                mIntervalCsetGuid,
                mBaseCsetsGuids);
        }

        void CalculateGuids()
        {
            #region Shortcut if guids already calculated
            // A null mBaseCsetsGuids means the GUIDs have not been resolved yet. Once the list is
            // assigned, all later calls return here.
            if (mBaseCsetsGuids != null)
                return;
            #endregion

            #region Convert cset integers into cset guids
            mBaseCsetsGuids = new System.Collections.ArrayList();

            // This costs one Plastic.API lookup per base changeset, plus three more below for the
            // source, destination and interval.
            foreach (long baseCset in mBaseCsets)
            {
                mBaseCsetsGuids.Add(Plastic.API.GetChangesetGuid(mRepSpec, baseCset));
            }

            mSrcCsetGuid = Plastic.API.GetChangesetGuid(mRepSpec, mSrcCset);
            mDstCsetGuid = Plastic.API.GetChangesetGuid(mRepSpec, mDstCset);
            mIntervalCsetGuid = Plastic.API.GetChangesetGuid(mRepSpec, mIntervalCset);
            #endregion
        }

        RepositorySpec mRepSpec;
        MergeType mMergeType;
        List<long> mBaseCsets;
        long mSrcCset;
        long mDstCset;
        long mIntervalCset;
        System.Guid mSrcCsetGuid;
        System.Guid mDstCsetGuid;
        System.Guid mIntervalCsetGuid;
        /// <summary>
        /// An untyped list holding Guid values, in the same order as mBaseCsets.
        /// </summary>
        System.Collections.IList mBaseCsetsGuids;
    }
}
