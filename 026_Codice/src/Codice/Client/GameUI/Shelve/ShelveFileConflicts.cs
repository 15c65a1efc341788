/*
 * Finds the file changes of one mount that collide with local edits and takes them out of the diff
 * list as GluonFileConflict entries. It also collects the workspace paths that must be checked
 * out. ResolveFileConflicts merges each conflict into its workspace file, and
 * CheckOutFileConflicts checks out a list of paths.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.GameUI.Checkin;
using Codice.Client.GameUI.Explorer;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.GameUI.Shelve
{
    internal static class ShelveFileConflicts
    {
        internal static List<GluonFileConflict> CalculateAndFilterFileConflicts(
            MountPointWithPath mount,
            WorkspaceInfo wkInfo,
            List<Difference> diffs,
            TreeChangedNodeCache treeChangedNodeCache,
            IWorkspaceTreeHandler wkTreeHandler,
            out List<string> pathsToCheckout)
        {
            List<GluonFileConflict> conflicts = new List<GluonFileConflict>();
            pathsToCheckout = new List<string>();

            // Iterates backwards so RemoveAt does not shift entries still to be visited; as a
            // result, the returned conflicts are in reverse list order.
            for (int i = diffs.Count - 1; i >= 0; i--)
            {
                Difference diff = diffs[i];

                // Only content changes to files are considered here.
                if (diff.Status != Difference.DiffNodeStatus.Changed)
                    continue;

                if (diff.IsDirectory)
                    continue;

                // Ignore merges that contain more than the content
                if (diff.OnlyChangedItemFsProtection)
                    continue;

                TreeChangedNode changedNode = treeChangedNodeCache.GetChangedNode(
                    mount.Mount.Id, diff.RevInfo.ItemId);

                // The item has a pending local change of one of these kinds. Its conflict uses the
                // workspace-relative path in repository format, and the path is queued for
                // checkout only if it is not checked out already.
                if (changedNode != null &&
                    (changedNode.Normal ||
                    changedNode.Copied ||
                    changedNode.Moved))
                {
                    string relativeWkPath = treeChangedNodeCache.GetRelativeWkPath(
                        changedNode);

                    GluonFileConflict conflict = new GluonFileConflict(
                        mount, diff.RevInfo, diff.Base,
                        WorkspacePath.ToCMFormat(relativeWkPath));

                    if (!changedNode.CheckedOut)
                        pathsToCheckout.Add(
                            Path.Combine(wkInfo.ClientPath, relativeWkPath));

                    conflicts.Add(conflict);
                    diffs.RemoveAt(i);
                    continue;
                }

                // Without such a pending change, the detector decides from the workspace file; on
                // a conflict the path is always queued for checkout.
                string cmPath = wkTreeHandler.GetItemCmPath(wkInfo, mount, diff.ItemId);

                string wkPath = WorkspacePath.GetWorkspacePathFromCmPath(
                    wkInfo.ClientPath, cmPath, Path.DirectorySeparatorChar);

                if (!FileConflictChangeDetector.IsFileConflictOnChanged(
                    wkInfo, wkPath, wkTreeHandler))
                    continue;

                GluonFileConflict fileConflict = new GluonFileConflict(
                    mount, diff.RevInfo, diff.Base, cmPath);

                conflicts.Add(fileConflict);

                diffs.RemoveAt(i);
                pathsToCheckout.Add(wkPath);
            }

            return conflicts;
        }

        internal static void ResolveFileConflicts(
            WorkspaceInfo wkInfo,
            List<GluonFileConflict> conflicts,
            FileTypeChecker fileTypeChecker,
            IToolLauncher xMergeLauncher,
            MergeResolutionOptions mergeOptions)
        {
            foreach (GluonFileConflict fileConflict in conflicts)
            {
                // The conflict's CmPath is mapped back to a local path before merging.
                string wkPath = WorkspacePath.GetWorkspacePathFromCmPath(
                    wkInfo.ClientPath, fileConflict.CmPath,
                    Path.DirectorySeparatorChar);

                MergeGluonFileConflict.MergeWithoutRebasingWkRev(
                    wkInfo, fileConflict, wkPath, fileTypeChecker,
                    xMergeLauncher, mergeOptions);
            }
        }

        internal static List<ItemError> CheckOutFileConflicts(
            List<string> paths,
            IOperationsHandler opHandler)
        {
            // Failed items are skipped and come back as errors, while a failing trigger throws its
            // after-trigger exception instead.
            WkCheckoutResult result = opHandler.OpCheckout(
                paths.ToArray(), OpCheckoutOptions.IgnoreFailed);

            if (result.HasTriggerFailed)
                throw result.AfterTriggerException;

            return result.SkippedErrors;
        }
    }
}
