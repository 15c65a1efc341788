/*
 * Picks the source, destination and base changeset ids used as the contributors of a file merge.
 * For ordinary conflicts these come from the merge source and its ancestor list. For an
 * intermediate conflict in a recursive merge, the virtual ancestor whose Id matches the result
 * revision's changeset supplies all three ids instead. If no match is found, the ordinary
 * contributors are used.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    public class ContributorsMapping
    {
        internal static ContributorsMapping Create(
            MergeSource mergeSource,
            MergeResult mergeResult)
        {
            return new ContributorsMapping(
                mergeSource.srcCsetId,
                mergeSource.dstCsetId,
                mergeResult.AncestorCsetIds,
                mergeResult.VirtualAncestors);
        }

        internal ContributorsMapping(
            long srcCsetId, long dstCsetId, long[] baseCsetIds,
            List<VirtualAncestor> virtualAncestors)
        {
            mSrcCsetId = srcCsetId;
            mDstCsetId = dstCsetId;
            mBaseCsetIds = baseCsetIds;
            mVirtualAncestors = virtualAncestors;
        }

        /// <summary>
        /// In a recursive merge the conflict is treated as an IntermediateFileConflict, and its
        /// result revision's changeset selects the virtual ancestor.
        /// </summary>
        internal Contributors GetContributors(FileConflict fileConflict)
        {
            if (SymbolicInfoHelper.IsRecursiveMerge(fileConflict))
            {
                IntermediateFileConflict intermediateConflict =
                    fileConflict as IntermediateFileConflict;

                return GetVirtualContributors(
                    intermediateConflict.ResultRevision.Changeset,
                    GetNormalContributors(),
                    mVirtualAncestors);
            }

            return GetNormalContributors();
        }

        /// <summary>
        /// The base is set only when there is exactly one ancestor; otherwise it is -1. For
        /// example, ancestors [5] give a base of 5, while [5, 7] give -1.
        /// </summary>
        internal Contributors GetNormalContributors()
        {
            return new Contributors()
            {
                SrcCsetId = mSrcCsetId,
                DstCsetId = mDstCsetId,
                BaseCsetId = mBaseCsetIds.Length == 1 ? mBaseCsetIds[0] : -1
            };
        }

        private static Contributors GetVirtualContributors(
            long csetId,
            Contributors contributors,
            List<VirtualAncestor> virtualAncestors)
        {
            VirtualAncestor virtualAncestor =
                FindVirtualAncestor(csetId, virtualAncestors);

            // With no matching virtual ancestor, the ordinary contributors built by the caller are
            // returned unchanged.
            if (virtualAncestor == null)
                return contributors;

            return new Contributors()
            {
                SrcCsetId = virtualAncestor.SrcChangeset,
                DstCsetId = virtualAncestor.DstChangeset,
                BaseCsetId = virtualAncestor.UsedAncestor
            };
        }

        private static VirtualAncestor FindVirtualAncestor(
            long csetId,
            List<VirtualAncestor> virtualAncestors)
        {
            // A null or empty list means no virtual ancestors. The search returns the first entry
            // whose Id equals the changeset id.
            if (virtualAncestors == null || virtualAncestors.Count == 0)
                return null;

            foreach (VirtualAncestor virtualAncestor in virtualAncestors)
            {
                if (virtualAncestor.Id == csetId)
                    return virtualAncestor;
            }

            return null;
        }

        long[] mBaseCsetIds;
        long mSrcCsetId;
        long mDstCsetId;
        List<VirtualAncestor> mVirtualAncestors;
    }

    /// <summary>
    /// A plain holder for the three changeset ids of a merge. -1 in BaseCsetId marks a base that
    /// could not be chosen from multiple ancestors.
    /// </summary>
    internal class Contributors
    {
        internal long SrcCsetId;
        internal long DstCsetId;
        internal long BaseCsetId;
    }
}
