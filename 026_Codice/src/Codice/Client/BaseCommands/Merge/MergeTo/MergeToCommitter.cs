/*
 * Commits a merge-to through a tree of writable xlinks, working depth first. For each writable
 * xlink conflict it builds the resulting xlink diff and works out the xlink's destination branch.
 * It then commits the xlink's own merge recursively and repoints the xlink at the changeset that
 * commit created. Only after all its children does it commit the parent level through
 * opHandler.OpMergeTo. Every commit is appended to the caller-owned createdCsets list, so child
 * changesets come before their parent's. When a level reports that a merge is still needed, its
 * entry replaces those of its direct children in neededMerges.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;

namespace Codice.Client.BaseCommands.Merge.MergeTo
{
    internal static class MergeToCommitter
    {
        internal static MergeToResult CommitMergeTo(
            MergeSource mergeSource,
            MergeConflictArray solvedConflicts,
            string comment,
            List<ClientMergeToResult.CreatedCsInfo> createdCsets,
            List<ClientMergeToResult.MergeInfo> neededMerges,
            IOperationsHandler opHandler)
        {
            // The top level always uses a not-loaded root mount point built from the source
            // repository.
            MountPointWithPath mount = MountPointWithPath.BuildNotLoadedRootMountPoint(
                mergeSource.repInfo);

            // Throws BR_NOT_FOUND if the destination branch cannot be read from the server.
            BranchInfo dstBrInfo = GetBranchInfo(mergeSource.repInfo, mergeSource.dstBrId);

            return CommitMountMergeTo(
                mount, mergeSource, solvedConflicts, dstBrInfo,
                comment, createdCsets, neededMerges,
                opHandler);
        }

        /// <summary>
        /// Recursive per-mount commit. The conflicts of this level must already hold the resolved
        /// file conflicts, and each xlink conflict's ResolvedConflicts holds the conflicts for its
        /// child level.
        /// </summary>
        static MergeToResult CommitMountMergeTo(
            MountPointWithPath mount,
            MergeSource mergeSource,
            MergeConflictArray solvedConflicts,
            BranchInfo dstBrInfo,
            string comment,
            List<ClientMergeToResult.CreatedCsInfo> createdCsets,
            List<ClientMergeToResult.MergeInfo> neededMerges,
            IOperationsHandler opHandler)
        {
            int index = 0;
            // Non-xlink conflicts are skipped here; they are sent as they are with the commit at
            // the end of this method.
            while (index < solvedConflicts.Count)
            {
                ClientWritableXlinkConflict xlinkConflict = solvedConflicts[index] as ClientWritableXlinkConflict;

                if (xlinkConflict == null)
                {
                    index++;
                    continue;
                }

                MountPointWithPath xlinkMount = XlinkMountPointBuilder
                    .BuildXlinkMountPointWithServerPath(xlinkConflict, mount);

                DiffXlinkChanged resultXlink = MergeToXlinkResultBuilder.BuildResultXlinkDiff(
                    mount.RepSpec, xlinkMount.RepSpec, xlinkMount.MountPath, dstBrInfo, xlinkConflict);

                // The result diff is set before the recursion because SolveXlinkBranchInfo and
                // UpdateResultXlinkDiffChangeset both read xlinkConflict.ResultDiff.
                xlinkConflict.SetResult(resultXlink);

                BranchInfo xlinkDstBrInfo = SolveXlinkBranchInfo(
                    xlinkConflict.XlinkMergeSource,
                    xlinkConflict.ResultDiff.Xlink,
                    mergeSource.repInfo,
                    dstBrInfo);

                // The child commit appends its created changesets and needed merges to the same
                // lists before this level's commit adds its own.
                MergeToResult xlinkMergeToResult = CommitMountMergeTo(
                    xlinkMount, xlinkConflict.XlinkMergeSource,
                    xlinkConflict.ResolvedConflicts,
                    xlinkDstBrInfo, comment, createdCsets, neededMerges,
                    opHandler);

                xlinkConflict.XlinkMergeResult = xlinkMergeToResult.MergeResult;

                // Repoints the result xlink at the GUID of the changeset the child commit just
                // created, so the parent commit below records the new target.
                UpdateResultXlinkDiffChangeset(
                    xlinkConflict.XlinkMergeSource.repInfo,
                    xlinkConflict.ResultDiff,
                    xlinkMergeToResult.CreatedChangesetId);

                index++;
            }

            // The parent's merge source carries all solved conflicts, including the xlink diffs
            // updated in the loop above.
            mergeSource.PreviousSolvedConflicts = solvedConflicts;
            MergeToResult mergeToResult = opHandler.OpMergeTo(mergeSource, comment);
            // The changeset is recorded before the status check, so the caller's rollback can
            // delete it if a later step throws.
            createdCsets.Add(new ClientMergeToResult.CreatedCsInfo(mount, dstBrInfo, mergeToResult.CreatedChangesetId));

            // Only the MergeToResultMergeNeeded status goes on to record a pending merge.
            if (mergeToResult.MergeResult.ResultStatus != MergeResultStatus.MergeToResultMergeNeeded) 
                return mergeToResult;

            // The status is rewritten to AncestorCalculated. For example, if a child xlink and
            // then this mount both need a merge, the child's entry is removed and only this
            // mount's entry remains.
            mergeToResult.MergeResult.ResultStatus = MergeResultStatus.AncestorCalculated;
            RemoveChildrenNeededMerges(mount.Id, neededMerges);
            neededMerges.Add(new ClientMergeToResult.MergeInfo(
                mount, mergeToResult.CreatedChangesetId, dstBrInfo));
            return mergeToResult;
        }

        /// <summary>
        /// Removes entries whose mount's direct parent is mountId. It walks backwards so RemoveAt
        /// does not shift entries that have not been visited yet.
        /// </summary>
        static void RemoveChildrenNeededMerges(
            MountPointId mountId,
            List<ClientMergeToResult.MergeInfo> neededMerges)
        {
            for (int i = neededMerges.Count - 1; i >= 0; i--)
            {
                if (!neededMerges[i].Mount.Id.Parent.Equals(mountId))
                    continue;

                neededMerges.RemoveAt(i);
            }
        }

        /// <summary>
        /// Reads the new changeset from the xlinked repository's server to get its GUID, which
        /// becomes the xlink's new changeset.
        /// </summary>
        static void UpdateResultXlinkDiffChangeset(
            RepositoryInfo repInfo,
            DiffXlinkChanged resultDiff,
            long resultCsetId)
        {
            ChangesetInfo cset = CmConnection.Get().GetItemHandler(repInfo.Server)
                .GetChangesetInfo(repInfo.Id, resultCsetId);

            resultDiff.Xlink.SetNewChangeset(cset.GUID);
        }

        /// <summary>
        /// Uses the merge source's destination branch when its id is positive. Otherwise it expands
        /// the result xlink against the parent's destination branch, using an XlinkRulesUpdater on
        /// that xlink, and stores the resolved id back on the merge source. The child's OpMergeTo
        /// call receives that same merge source.
        /// </summary>
        static BranchInfo SolveXlinkBranchInfo(
            MergeSource xlinkMergeSource,
            Codice.CM.Common.Tree.Xlink resultXlink,
            RepositoryInfo parentRepInfo,
            BranchInfo parentDstBrInfo)
        {
            if (xlinkMergeSource.dstBrId > 0)
                return GetBranchInfo(
                    xlinkMergeSource.repInfo,
                    xlinkMergeSource.dstBrId);

            ClientXlink xlinkToResolve = XlinkResolver.Get()
                .ConvertXlinkToClientXlink(resultXlink, parentRepInfo);

            string brMountPath = string.Empty;

            BranchInfo brInfo = ClientXlinkBranchExpander
                .GetXlinkExpansionBranchInfo(
                    brMountPath, xlinkToResolve,
                    parentDstBrInfo, parentDstBrInfo,
                    true, new XlinkRulesUpdater(resultXlink));

            xlinkMergeSource.dstBrId = brInfo.Id;
            return brInfo;
        }

        /// <summary>
        /// A null branch turns into CmException BR_NOT_FOUND, with the branch id and repository in
        /// its message.
        /// </summary>
        static BranchInfo GetBranchInfo(
            RepositoryInfo repInfo, long brId)
        {
            BranchInfo brInfo = CmConnection.Get().GetBranchHandler(repInfo.Server)
                .GetBranchInfo(repInfo.Id, brId);

            if (brInfo != null)
                return brInfo;

            throw new CmException("BR_NOT_FOUND", string.Format("{0}@{1}", brId, repInfo));
        }
    }
}
