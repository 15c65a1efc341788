/*
 * Computes the differences a changeset introduces over its parent, across the workspace's root
 * mount and its xlinked mounts, and groups them into one ChangesByMount per mount. Diffs are
 * walked in the order the diff command returns them, and a new group starts whenever the mount
 * changes, so a mount that reappears later forms a separate group. Changed xlinks are dropped.
 * Added xlinks that point to a shelve are reported as errors and dropped. Groups whose mount
 * cannot be resolved in the workspace are discarded.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.GameUI.Shelve
{
    /// <summary>
    /// Pairs a mount with its differences; the list itself is mutable, and
    /// FilterNonApplicableChanges removes entries from it in place.
    /// </summary>
    public class ChangesByMount
    {
        public readonly MountPointWithPath Mount;
        public readonly List<Difference> Diffs;

        public ChangesByMount(MountPointWithPath mount, List<Difference> diffs)
        {
            Mount = mount;
            Diffs = diffs;
        }
    }

    internal static class CalculateDiffsByMount
    {
        internal static List<ChangesByMount> Calculate(
            WorkspaceInfo wkInfo,
            ChangesetInfo cset,
            IWorkspaceTreeHandler wkTreeHandler,
            out List<ErrorMessage> errors)
        {
            // errors is assigned first, so callers get an empty list rather than null when nothing
            // fails or there are no diffs.
            errors = new List<ErrorMessage>();

            DiffChangesetCmdImpl diffChangesetCmd = new DiffChangesetCmdImpl(null);
            MountPointWithPath rootMountPoint = CmConnection.Get().GetWorkspaceTreeHandler().
                GetMountPointFromPath(wkInfo.ClientPath);

            var clientDiffs = diffChangesetCmd.DiffWithKeepMountRelativePathOption(
                rootMountPoint, cset.ParentId, cset.ChangesetId,
                DiffModifiers.ReturnForApplying, true);

            List<ChangesByMount> result = new List<ChangesByMount>();

            // With no diffs there is no first mount to start from, so the method returns before
            // reading clientDiffs[0].
            if (clientDiffs.Count == 0)
                return result;

            MountPointWithPath currentMount = clientDiffs[0].Mount;
            List<Difference> currentMountDiffs = new List<Difference>();

            foreach (ClientDiff clientDiff in clientDiffs)
            {
                // Xlink diffs with Changed status are skipped entirely; an Added xlink whose
                // target resolves to a shelve becomes an error instead of a diff.
                if (clientDiff.Diff is DiffXlinkChanged)
                {
                    if (clientDiff.Diff.Status == Difference.DiffNodeStatus.Changed)
                    {
                        continue;
                    }

                    if (clientDiff.Diff.Status == Difference.DiffNodeStatus.Added &&
                        AddedXlinkPointsToShelve((DiffXlinkChanged)clientDiff.Diff))
                    {
                        errors.Add(BuildAddedXlinkPointintToShelveError(
                            rootMountPoint, clientDiff.Diff));
                        continue;
                    }
                }

                // The mount changed, so the finished group is flushed before a new one starts.
                if (!clientDiff.Mount.Equals(currentMount))
                {
                    AddChangesByMountIfMountIsLoadedInWorkspace(
                        wkInfo, currentMount.Id,
                        currentMountDiffs, wkTreeHandler, result);

                    currentMount = clientDiff.Mount;
                    currentMountDiffs = new List<Difference>();
                }

                currentMountDiffs.Add(clientDiff.Diff);
            }

            // The loop only flushes a group when the mount changes, so the last group is added
            // here.
            AddChangesByMountIfMountIsLoadedInWorkspace(
                wkInfo, currentMount.Id,
                currentMountDiffs, wkTreeHandler, result);

            return result;
        }

        static void AddChangesByMountIfMountIsLoadedInWorkspace(
            WorkspaceInfo wkInfo,
            Codice.Client.Commands.Mount.MountPointId mountId,
            List<Difference> mountDiffs,
            IWorkspaceTreeHandler wkTreeHandler,
            List<ChangesByMount> result)
        {
            // false is passed through to the handler; a null mount means it is not loaded in this
            // workspace, and its diffs are dropped without an error.
            MountPointWithPath currentMount = wkTreeHandler.GetMountPointFromId(
                wkInfo, mountId, false);

            if (currentMount == null)
                return;

            result.Add(new ChangesByMount(currentMount, mountDiffs));
        }

        static bool AddedXlinkPointsToShelve(DiffXlinkChanged diff)
        {
            Codice.CM.Common.Tree.Xlink xlink = diff.Xlink;

            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(xlink.RepSpec);
            long itemChId = XlinkResolver.Get().GetChangesetId(xlink, repInfo);

            // A resolved changeset id below -1 is what this check treats as a shelve target; -1
            // and higher pass.
            return itemChId < -1L;
        }

        static ErrorMessage BuildAddedXlinkPointintToShelveError(MountPointWithPath mount, Difference diff)
        {
            // The error is keyed by the full repository path, while its message shows the
            // workspace-relative path.
            string fullCmPathName = mount.GetFullCmPath(diff.Path);

            string wkPath = Codice.Client.Common.WorkspacePath.GetWorkspaceRelativePathFromCmPath(
                fullCmPathName, Path.DirectorySeparatorChar);

            return new ErrorMessage(fullCmPathName,
                string.Format(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.XlinkPointsToShelveTarget),
                    wkPath));
        }
    }
}
