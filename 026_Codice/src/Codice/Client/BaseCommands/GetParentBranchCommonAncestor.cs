/*
 * Finds the changeset to diff a branch against when pending integration is shown. It locates the
 * parent branch and returns at once when both heads are the same changeset. Otherwise it asks the
 * server to calculate a merge from the branch head into the parent head, requesting only the
 * common ancestor. Statuses meaning no merge is needed yield the branch's own head, and several
 * ancestors collapse to the highest id. Every failure returns false with the id left at -1.
 */
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public static class GetParentBranchCommonAncestor
    {
        /// <summary>
        /// Callers must check the return value, because the out value is -1 on every false path: no
        /// parent, an unusable merge result, or an empty ancestor list.
        /// </summary>
        public static bool TryGet(RepositoryInfo repInfo, BranchInfo brInfo, out long ancestorCsetId)
        {
            BranchInfo parentBranchInfo = GetParentBranch(repInfo, brInfo);

            // If the branch has no parent we can't get its ancestor
            ancestorCsetId = -1;

            if (parentBranchInfo == null)
                return false;

            // In case the parent & current head are on same cset, we don't need to CalculateMerge
            if (parentBranchInfo.Changeset == brInfo.Changeset)
            {
                ancestorCsetId = parentBranchInfo.Changeset;
                return true;
            }

            // The merge source is the branch head and the destination is the parent head, matching
            // the parameter order of BuildMergeSource.
            MergeResult mergeResult = CmConnection.Get().GetItemHandler(
                repInfo.Server).CalculateMerge(
                    BuildMergeSource(
                        repInfo, parentBranchInfo.Changeset, brInfo.Changeset));

            if (!IsValidMergeResult(mergeResult))
                return false;

            if (mergeResult.ResultStatus == MergeResultStatus.MergeNotNeeded
                || mergeResult.ResultStatus == MergeResultStatus.MergeNotNeededAlreadyConnected)
            {
                // Scenario: requesting mergelinks between the cset where the branch was created
                // and the current branch head. Since it is the same as child/parent of /main we
                // have to be able to show all the mergelinks between both
                //   br_a
                //   /-----
                // main/cs:1@br:/main/br_a
                ancestorCsetId = brInfo.Changeset;
                return true;
            }

            if (mergeResult.AncestorCsetIds == null || mergeResult.AncestorCsetIds.Length == 0)
                return false;

            ancestorCsetId = GetValidAncestor(mergeResult.AncestorCsetIds);
            return true;
        }

        /// <summary>
        /// The stored parent branch id is used when it is set. A value of -1 sends the lookup
        /// through the changeset the branch was created from, and then to that changeset's branch.
        /// </summary>
        static BranchInfo GetParentBranch(RepositoryInfo repInfo, BranchInfo brInfo)
        {
            if (brInfo.ParentBranch != -1)
                return CmConnection.Get().GetBranchHandler(repInfo.Server).
                    GetBranchInfo(repInfo.Id, brInfo.ParentBranch);

            ChangesetInfo changeset = CmConnection.Get().GetItemHandler(repInfo.Server).
                                  GetParentChangesetForBranch(repInfo.Id, brInfo.Id);

            return CmConnection.Get().GetBranchHandler(repInfo.Server).
                GetBranchInfo(repInfo.Id, changeset.BranchId);
        }

        static MergeSource BuildMergeSource(
            RepositoryInfo repInfo,
            long parentBranchHead,
            long branchHead)
        {
            return new MergeSource
            {
                repInfo = repInfo,
                srcCsetId = branchHead,
                dstCsetId = parentBranchHead,
                mergeOptions = MergeOptions.Recursive | MergeOptions.Merge | MergeOptions.GetOnlyCommonAncestor
            };
        }

        /// <summary>
        /// Only these three statuses carry a usable answer; any other status, or a null result,
        /// makes TryGet fail.
        /// </summary>
        static bool IsValidMergeResult(MergeResult mergeResult)
        {
            if (mergeResult == null)
                return false;

            return mergeResult.ResultStatus == MergeResultStatus.AncestorCalculated
                || mergeResult.ResultStatus == MergeResultStatus.MergeNotNeeded
                || mergeResult.ResultStatus == MergeResultStatus.MergeNotNeededAlreadyConnected;
        }

        /// <summary>
        /// Picks the largest id, so {12, 40, 31} yields 40. It needs a non-empty array, which
        /// TryGet ensures before calling.
        /// </summary>
        static long GetValidAncestor(long[] ancestorCsetIds)
        {
            if (ancestorCsetIds.Length == 1)
                return ancestorCsetIds[0];

            long result = ancestorCsetIds[0];
            for (int i = 1; i < ancestorCsetIds.Length; i++)
                result = System.Math.Max(result, ancestorCsetIds[i]);

            return result;
        }
    }
}
