/*
 * Builds MergeSource objects that describe what to merge, and initial dialog parameters from a
 * merge type. Both BuildMergeSource overloads send the core build to the base-command builder,
 * with parameters derived from the merge type and flags. FillMergeSource then sets the destination
 * to the workspace's loaded changeset and marks starting merges. The second overload also resolves
 * the mount itself, and the incoming-merge builder fills a MergeSource by hand.
 */
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;

using Codice.Utils;

using Codice.CM.Common;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands.Merge;

using PlasticGui.WorkspaceWindow;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeSourceBuilder
    {
        /// <summary>
        /// The caller supplies the mount, and the loaded destination changeset is read from it.
        /// </summary>
        public static MergeSource BuildMergeSource(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            ChangesetSpec ancestorSpec,
            ObjectSpec mergeSpec,
            BranchSpec destinationSpec,
            EnumMergeType mergeType,
            bool ignoreMergeTracking,
            bool manualStrategy,
            bool bIsStartingMerge)
        {
            MergeSource result = Codice.Client.BaseCommands.Merge.MergeSourceBuilder.BuildMergeSource(
                repInfo,
                ancestorSpec,
                mergeSpec,
                destinationSpec,
                BuildMergeParameters(mergeType, ignoreMergeTracking, manualStrategy));

            return FillMergeSource(
                wkInfo,
                mount,
                mergeType,
                bIsStartingMerge,
                result);
        }

        /// <summary>
        /// The parameter order differs from the other overload: bIsStartingMerge comes before
        /// ignoreMergeTracking, so positional calls must not be swapped. The mount is resolved
        /// after the core build, from result.repInfo, and is assigned before FillMergeSource reads
        /// it.
        /// </summary>
        public static MergeSource BuildMergeSource(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            ChangesetSpec ancestorSpec,
            ObjectSpec mergeSpec,
            BranchSpec destinationSpec,
            EnumMergeType mergeType,
            bool bIsStartingMerge,
            bool ignoreMergeTracking,
            bool manualStrategy,
            string mountCmPath,
            out MountPointWithPath mount)
        {
            MergeSource result = Codice.Client.BaseCommands.Merge.MergeSourceBuilder.BuildMergeSource(
                repInfo,
                ancestorSpec,
                mergeSpec,
                destinationSpec,
                BuildMergeParameters(mergeType, ignoreMergeTracking, manualStrategy));

            mount = BuildMountPoint(wkInfo, result.repInfo, mountCmPath, mergeType);

            return FillMergeSource(
                wkInfo,
                mount,
                mergeType,
                bIsStartingMerge,
                result);
        }

        /// <summary>
        /// Builds without an ancestor or merge parameters. The options are Recursive, Merge and
        /// StartingMerge regardless of the head id, and the destination is the changeset loaded at
        /// the given mount.
        /// </summary>
        public static MergeSource BuildIncomingMergeSourceFromHeadChangesetId(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            MountPointWithPath mount,
            long headCsetId)
        {
            MergeSource result = new MergeSource();
            result.repInfo = repInfo;
            result.srcCsetId = headCsetId;

            result.mergeOptions = MergeOptions.Recursive |
                MergeOptions.Merge | MergeOptions.StartingMerge;

            IWorkspaceTreeHandler treeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            result.dstCsetId = treeHandler.GetLoadedChangeset(wkInfo, mount);

            return result;
        }

        /// <summary>
        /// Merge types not listed in the switch, such as ChangesetMerge, leave every flag false.
        /// For example, IntervalCherrypickSubtractiveMerge sets CherryPicking, Subtractive and
        /// Interval.
        /// </summary>
        public static MergeDialogParameters BuildMergeDialogParameters(
            EnumMergeType mergeType,
            RepositorySpec repSpec)
        {
            MergeDialogParameters result = new MergeDialogParameters();
            result.Options = new MergeDialogOptions();
            result.RepositorySpec = repSpec;

            switch (mergeType)
            {
                case EnumMergeType.ChangesetIntervalCherryPick:
                    result.CherryPicking = true;
                    result.Interval = true;
                    break;
                case EnumMergeType.BranchCherryPick:
                case EnumMergeType.ChangesetCherryPick:
                    result.CherryPicking = true;
                    break;
                case EnumMergeType.CherrypickSubtractiveMerge:
                    result.CherryPicking = true;
                    result.Subtractive = true;
                    break;
                case EnumMergeType.IntervalCherrypickSubtractiveMerge:
                    result.CherryPicking = true;
                    result.Subtractive = true;
                    result.Interval = true;
                    break;
            }

            // The Manual strategy is chosen only for a non-interval merge with an explicit
            // ancestor; otherwise Strategy keeps its default value.
            if (!result.Interval && result.AncestorSpec != null)
            {
                result.Strategy = MergeStrategy.Manual;
            }

            return result;
        }

        /// <summary>
        /// A merge-to targets a branch rather than the workspace, so it gets a not-loaded root
        /// mount. Other merges look up the workspace mount of that repository at mountCmPath.
        /// </summary>
        static MountPointWithPath BuildMountPoint(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            string mountCmPath,
            EnumMergeType mergeType)
        {
            if (MergeTypeClassifier.IsMergeTo(mergeType))
                return MountPointWithPath.BuildNotLoadedRootMountPoint(repInfo);

            return GetMountPointForRep.Get(
                wkInfo,
                repInfo,
                mountCmPath,
                CmConnection.Get().GetWorkspaceTreeHandler());
        }

        /// <summary>
        /// For merge-to, dstCsetId is left as the core builder set it. StartingMerge is OR-ed in,
        /// so options already present are kept. It is skipped for shelves.
        /// </summary>
        static MergeSource FillMergeSource(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            EnumMergeType mergeType,
            bool bIsStartingMerge,
            MergeSource result)
        {
            if (!MergeTypeClassifier.IsMergeTo(mergeType))
            {
                IWorkspaceTreeHandler treeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
                result.dstCsetId = treeHandler.GetLoadedChangeset(wkInfo, mount);
            }

            if (bIsStartingMerge && !IsShelve(result))
                result.mergeOptions |= MergeOptions.StartingMerge;

            return result;
        }

        /// <summary>
        /// Interval is true for interval merge types and also for BranchCherryPick. The Forced flag
        /// maps from ignoreMergeTracking. manualStrategy picks Manual over Recursive.
        /// </summary>
        static MergeParameters BuildMergeParameters(
            EnumMergeType mergeType,
            bool ignoreMergeTracking,
            bool manualStrategy)
        {
            return new MergeParameters()
            {
                CherryPicking = MergeTypeClassifier.IsCherrypickMerge(mergeType),
                Subtractive = MergeTypeClassifier.IsSubtractiveMerge(mergeType),
                Forced = ignoreMergeTracking,
                Strategy = manualStrategy ?
                    MergeStrategy.Manual : MergeStrategy.Recursive,
                Interval =
                    MergeTypeClassifier.IsIntervalMerge(mergeType) ||
                    mergeType == EnumMergeType.BranchCherryPick
            };
        }

        /// <summary>
        /// A negative source id marks a shelve: -3 is a shelve, while 0 and 15 are not.
        /// </summary>
        static bool IsShelve(MergeSource mergeSource)
        {
            return mergeSource.srcCsetId < 0;
        }
    }
}
