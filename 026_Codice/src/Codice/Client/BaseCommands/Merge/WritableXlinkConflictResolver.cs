/*
 * Resolves writable xlink conflicts by running a nested merge inside the xlinked repository.
 * TryToResolveConflict and ResolveConflict build a mount point and a MergeSource for the xlink.
 * The MergeSource takes the xlink's repository, a destination branch found by expanding the xlink
 * on the container's destination branch, and the container's cloaked rules re-rooted at the xlink
 * path. FindMerge runs the nested merge, and the result is stored on the conflict with nested
 * resolved writable xlink conflicts collected in its ResolvedConflicts. UpdateResolvedConflict
 * later re-runs the nested merge for a conflict already resolved, feeding back those resolved
 * conflicts.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge
{
    public class WritableXlinkConflictResolver
    {
        public static void TryToResolveConflict(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            ClientWritableXlinkConflict conflict,
            Commands.Tree.TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            IOperationsHandler opHandler,
            IWorkspaceTreeHandler treeHandler)
        {
            //check if merge is needed with common ancestor
            if (!conflict.IsCopyMerge && IsAncestorNeeded(mergeSource))
                return;

            // Passing -1 means no manual ancestor, so the StartingMerge flag is not added in
            // ResolveConflict; manual merges that are not copy merges return early above and are
            // left unresolved.
            ResolveConflict(
                wkInfo, mergeSource, mount,
                conflict, changedTree, -1, storeMergeProgress,
                opHandler, treeHandler);
        }

        public static void UpdateResolvedConflict(
            WorkspaceInfo wkInfo,
            ClientWritableXlinkConflict conflict,
            MountPoint xlinkMount,
            Commands.Tree.TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            IOperationsHandler opHandler,
            IWorkspaceTreeHandler treeHandler)
        {
            // Only conflicts already resolved with a stored merge source can be recomputed;
            // anything else is left untouched.
            if (!conflict.IsResolved())
                return;

            if (conflict.XlinkMergeSource == null)
                return;

            // The old subset result is dropped here; XlinkMergeResult is replaced just below by a
            // fresh computation.
            conflict.XlinkMergeSubSetResult = null;

            //repeat the merge only against the xlink content without the xlink resolved conflicts
            //and then merge again the resolved conflicts
            conflict.XlinkMergeSource.PreviousSolvedConflicts = conflict.ResolvedConflicts;

            // The merge is repeated with PreviousSolvedConflicts set, so sub-conflicts already
            // resolved are carried into the new result.
            conflict.XlinkMergeResult =
                FindMerge.FindForXlinkConflicResolution(
                    wkInfo, conflict.XlinkMergeSource, xlinkMount, changedTree, storeMergeProgress,
                    opHandler, treeHandler);
        }

        public static void ResolveConflict(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            ClientWritableXlinkConflict conflict,
            Commands.Tree.TreeChangedNode changedTree,
            long manualAncestorCsetId,
            StoreMergeProgress storeMergeProgress,
            IOperationsHandler opHandler,
            IWorkspaceTreeHandler treeHandler)
        {
            // The xlink mount point is derived from the container mount, so nested merge state is
            // kept apart from the container's.
            MountPoint xlinkMount = XlinkMountPointBuilder.BuildXlinkMountPoint(conflict, mount);

            MergeSource xlinkMergeSource = GetMergeSource(
                mergeSource, conflict, manualAncestorCsetId);

            //if manual merge, force a manual merge against the common ancestor
            if (manualAncestorCsetId != -1)
                xlinkMergeSource.mergeOptions |= MergeOptions.StartingMerge;

            MergeResult mergeResults =
                FindMerge.FindForXlinkConflicResolution(
                    wkInfo, xlinkMergeSource, xlinkMount, changedTree, storeMergeProgress,
                    opHandler, treeHandler);

            // The conflict is marked resolved with this source even when the merge returns null,
            // which is what lets UpdateResolvedConflict re-run it later.
            conflict.Resolve(xlinkMergeSource, mergeResults);

            if (mergeResults == null || mergeResults.ResultConflicts == null)
                return;

            // Nested writable xlink conflicts that the inner merge already resolved are appended
            // to this conflict's ResolvedConflicts list.
            FillSolvedXlinkWritableConflicts(
                mergeResults.ResultConflicts.WritableXlinkConflicts, conflict.ResolvedConflicts);
        }

        static void FillSolvedXlinkWritableConflicts(
            MergeConflictArray writableXlinkConflicts,
            MergeConflictArray resolvedConflicts)
        {
            // An empty list adds nothing; each element is cast to WritableXlinkConflict, and
            // unresolved ones are skipped.
            if (writableXlinkConflicts.Count == 0)
                return;

            MergeConflictArray mergeSolutions = new MergeConflictArray();

            // 1. Resolved conflicts internals
            foreach (WritableXlinkConflict subConflict in writableXlinkConflicts)
            {
                if (!subConflict.IsResolved())
                    continue;

                resolvedConflicts.Add(subConflict);
            }
        }

        internal static MergeCloakedInfo GetMountCloakedInfo(
            WritableXlinkConflict conflict, MergeCloakedInfo parentCloakedInfo)
        {
            // No cloaking on the container means no cloaking inside the xlink.
            if (parentCloakedInfo == null)
                return null;

            MergeCloakedInfo xlinkCloakedInfo = new MergeCloakedInfo();
            xlinkCloakedInfo.CloakedRules = parentCloakedInfo.CloakedRules;
            xlinkCloakedInfo.Options = parentCloakedInfo.Options;

            // The destination path is preferred; the source path is used only when the conflict
            // has no destination side.
            string path = conflict.Dst == null ? conflict.Src.Path : conflict.Dst.Path;

            // A root mount path is not prefixed: xlink path "/lib" under mount "/" stays "/lib",
            // but under "/sub" becomes "/sub/lib".
            xlinkCloakedInfo.MountPath = parentCloakedInfo.MountPath == "/" ?
                path : parentCloakedInfo.MountPath + path;

            return xlinkCloakedInfo;
        }

        static MergeSource GetMergeSource(
            MergeSource containerMergeSource,
            ClientWritableXlinkConflict conflict,
            long manualAncestorCsetId)
        {
            RepositoryInfo repInfo =
                GetWritableXlinkConflictRepositoryInfo(
                    containerMergeSource.repInfo, conflict);

            // The container's destination branch is translated into the xlinked repository's
            // branch before the merge source is built.
            long dstBrId = GetDestinationBranchId(containerMergeSource, conflict);

            MergeSource mergeSource = ResolveWritableXlinkMergeSource.GetMergeSource(
                containerMergeSource,
                conflict,
                repInfo,
                dstBrId,
                manualAncestorCsetId,
                new ResolveChangesetXlink());

            // The container's cloaked info is applied only when it exists, re-rooted to the xlink
            // path.
            if (containerMergeSource.CloakedInfo == null)
                return mergeSource;

            mergeSource.CloakedInfo = GetMountCloakedInfo(conflict, containerMergeSource.CloakedInfo);

            return mergeSource;
        }

        static long GetDestinationBranchId(
            MergeSource containerMergeSource,
            ClientWritableXlinkConflict conflict)
        {
            // The values 0 and -1 are returned unchanged, without any lookup.
            if (containerMergeSource.dstBrId == 0)
                return 0;

            if (containerMergeSource.dstBrId == -1)
                return -1;

            BranchInfo containerDestinationBranch = CmConnection.Get(
                ).GetBranchHandler(containerMergeSource.repInfo.Server
                ).GetBranchInfo(containerMergeSource.repInfo.Id, containerMergeSource.dstBrId);

            // An unknown branch id throws BR_NOT_FOUND with a spec such as "br:7@repo" built from
            // the id and repository info.
            if (containerDestinationBranch == null)
            {
                throw new CmException(
                    "BR_NOT_FOUND",
                    string.Format("br:{0}@{1}",
                        containerMergeSource.dstBrId, containerMergeSource.repInfo));
            }

            string fullPath = string.Empty;

            Codice.Client.Commands.Xlinks.ClientXlink clientXlink =
                Common.Xlinks.XlinkResolver.Get().ConvertXlinkToClientXlink(
                    GetXlinkForDestinationBranch(conflict),
                    containerMergeSource.repInfo);

            // The xlink is expanded against the container's destination branch, which is passed as
            // both branch arguments.
            BranchInfo xlinkBranch = ClientXlinkBranchExpander.GetXlinkExpansionBranchInfo(
                fullPath, clientXlink,
                containerDestinationBranch, containerDestinationBranch, false, null);

            // If the xlink has no expansion branch for that destination, -1 is returned.
            return xlinkBranch == null ? -1 : xlinkBranch.BranchId;
        }

        static Xlink GetXlinkForDestinationBranch(ClientWritableXlinkConflict conflict)
        {
            // Order of preference: the result diff's xlink, then the destination's, then the
            // source's base xlink, then the source's own xlink.
            if (conflict.ResultDiff != null)
                return conflict.ResultDiff.Xlink;

            if (conflict.Dst != null)
                return conflict.Dst.Xlink;

            if (conflict.Src.BaseXlink != null)
                return conflict.Src.BaseXlink;

            return conflict.Src.Xlink;
        }

        public static RepositoryInfo GetWritableXlinkConflictRepositoryInfo(
            RepositoryInfo containerRepInfo,
            ClientWritableXlinkConflict conflict)
        {
            // A copy merge reads the repository from the source xlink; otherwise the destination
            // side must be present, since its xlink is dereferenced.
            Xlink xlink = conflict.IsCopyMerge ?
                conflict.Src.Xlink : conflict.Dst.Xlink;

            return Common.Xlinks.XlinkResolver.Get().GetRepositoryInfo(
                xlink,
                containerRepInfo);
        }

        static bool IsAncestorNeeded(MergeSource source)
        {
            return MergeOptionsChecker.IsManual(source.mergeOptions);
        }

        /// <summary>
        /// Lets ResolveWritableXlinkMergeSource look up the xlink's changeset id through the shared
        /// XlinkResolver.
        /// </summary>
        internal class ResolveChangesetXlink :
            ResolveWritableXlinkMergeSource.IResolveXlinkChangeset
        {
            long ResolveWritableXlinkMergeSource.IResolveXlinkChangeset.Resolve(
                RepositoryInfo repInfo, Xlink xlink)
            {
                return Common.Xlinks.XlinkResolver.Get().GetChangesetId(repInfo, xlink);
            }
        }
    }
}
