/*
 * Builds the tree of changes to check in, on top of the head tree. TryGenerateHeadChangedTree
 * first converts the head tree into a changed-node tree. It then applies the differences of the
 * root mount, and recursively of each child mount, through MountDifferencesApplier. Finally it
 * trims nodes that are not needed with HeadChangedTreeCleaner. Conflicts found along the way
 * either throw CheckinConflictsException or, when errors may be ignored, are recorded in
 * ignoredChanges and ignoredErrors, and the method returns false with a null tree.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.GameUI.Checkin.TreeOperations;
using Codice.CM.Common.Tree;
using Codice.LogWrapper;

namespace Codice.Client.GameUI.Checkin
{
    public static class HeadChangedTreeGenerator
    {
        public static bool TryGenerateHeadChangedTree(
            TreeNode headTree,
            CheckinDifferencesTree diffTree,
            ConfirmedMounts confirmedMounts,
            AddedDirsLoadedFromHead reusedDirs,
            bool bSkipWarnings,
            IgnoredChanges ignoredChanges,
            bool bIgnoreErrors,
            List<ItemError> ignoredErrors,
            CheckinChangesFinder localChgFinder,
            out TreeChangedNode headChgTree)
        {
            // With no differences the method succeeds with a null tree, and the head tree is never
            // checked.
            if (diffTree == null || diffTree.IsEmpty)
            {
                headChgTree = null;
                return true;
            }

            if (headTree == null)
                throw new NotSupportedException("Head tree cannot be null");

            // Differences from every mount are applied to this converted tree in place.
            headChgTree = ChangedNodeConverter.BuildTreeChangedNode(headTree);

            if (!TryApplyDifferences(
                headChgTree, diffTree, reusedDirs,
                localChgFinder, bSkipWarnings, ignoredChanges, bIgnoreErrors, ignoredErrors))
            {
                // A false return always comes with a null tree, and the conflicting items are now
                // in ignoredChanges.
                headChgTree = null;
                return false;
            }

            // The cleaner can return null when nothing remains, which still counts as success.
            headChgTree = HeadChangedTreeCleaner.CleanHeadChangedTree(headChgTree);
            return true;
        }

        static bool TryApplyDifferences(
            TreeChangedNode headChgTree,
            CheckinDifferencesTree diffTree,
            AddedDirsLoadedFromHead reusedDirs,
            CheckinChangesFinder localChgFinder,
            bool bSkipWarnings,
            IgnoredChanges ignoredChanges,
            bool bIgnoreErrors,
            List<ItemError> ignoredErrors)
        {
            List<CheckinConflict> conflicts = new List<CheckinConflict>();
            List<GluonFileConflict> fileConflicts = new List<GluonFileConflict>();

            // Conflicts from every mount are gathered before deciding, so all of them are reported
            // together.
            ApplyDifferences(
                diffTree.Mount,
                headChgTree,
                diffTree,
                conflicts,
                fileConflicts,
                reusedDirs,
                localChgFinder,
                bSkipWarnings);

            if (conflicts.Count == 0)
                return true;

            // Both lists go into the one exception.
            if (!bIgnoreErrors)
                throw new CheckinConflictsException(conflicts, fileConflicts);

            // Only CheckinConflict entries are recorded; fileConflicts is used only for the
            // exception above.
            foreach (CheckinConflict conflict in conflicts)
            {
                ignoredErrors.Add(new ItemError(
                    localChgFinder.GetChangeCmPath(conflict.Mount.Id, conflict.ItemId),
                    new Exception(conflict.Description)));

                ignoredChanges.AddIgnoredItem(conflict.Mount.Id, conflict.ItemId);
            }

            return false;
        }

        static void ApplyDifferences(
            MountPointWithPath headMount,
            TreeChangedNode headMountChgTree,
            CheckinDifferencesTree diffTree,
            IList<CheckinConflict> conflicts,
            List<GluonFileConflict> fileConflicts,
            AddedDirsLoadedFromHead reusedDirs,
            CheckinChangesFinder localChgFinder,
            bool bSkipWarnings)
        {
            // The finder and tree operations are built for this mount's subtree only, so each
            // level of the recursion works on its own part of the tree.
            MountAddedDirsLoadedFromHead mountReusedDirs =
                reusedDirs.GetMountAddedDirsLoadedFromHead(headMount.Id);

            HeadNodeCachedFinder headNodeCachedFinder =
                new HeadNodeCachedFinder(headMountChgTree, mountReusedDirs);

            ChangedTreeOperations chgTreeOp =
                new ChangedTreeOperations(headMountChgTree, headNodeCachedFinder);

            // A mount can have no differences of its own and still have children with differences,
            // which are handled below.
            if (diffTree.HasDifferences)
            {
                MountDifferencesApplier.ApplyDifferences(
                    diffTree,
                    conflicts,
                    fileConflicts,
                    headNodeCachedFinder,
                    localChgFinder,
                    chgTreeOp,
                    mountReusedDirs,
                    bSkipWarnings);
            }

            if (!diffTree.HasChildren)
                return;

            foreach (CheckinDifferencesTree childDiffTree in diffTree.Children)
            {
                string cmPath = childDiffTree.Mount.MountPath;
                MountPointWithPath mount = childDiffTree.Mount;
                string relativeCmPath = headMount.GetRelativeCmPath(mount.MountPath);

                // The child mount's recorded path still resolves to its item in head, so the
                // recursion uses the subtree at that path.
                if (headNodeCachedFinder.IsValidPathForItem(relativeCmPath, mount.Id.Id))
                {
                    ApplyDifferences(
                        mount,
                        chgTreeOp.GetXlinkSubTree(relativeCmPath, cmPath),
                        childDiffTree,
                        conflicts,
                        fileConflicts,
                        reusedDirs,
                        localChgFinder,
                        bSkipWarnings);

                    continue;
                }

                // The path to the mount has changed... likely because of a move of the cm path of the mount point.
                relativeCmPath = headNodeCachedFinder.GetItemPath(mount.Id.Id);

                // the mount point is not loaded.... so just apply the diff of the mount (not reconstructed path)
                if (string.IsNullOrEmpty(relativeCmPath))
                {                    
                    // The child's differences are applied with a null head subtree.
                    ApplyDifferences(
                        mount,
                        null,
                        childDiffTree,
                        conflicts,
                        fileConflicts,
                        reusedDirs,
                        localChgFinder,
                        bSkipWarnings);

                    continue;
                }

                // The mount is rebuilt with a full path taken from the item's current relative
                // path through headMount.GetFullCmPath. The original cmPath is still passed to
                // GetXlinkSubTree together with the new relative path.
                mount = new MountPointWithPath(
                    mount.Id,
                    mount.RepSpec,
                    headMount.GetFullCmPath(relativeCmPath));

                ApplyDifferences(
                    mount,
                    chgTreeOp.GetXlinkSubTree(relativeCmPath, cmPath),
                    childDiffTree,
                    conflicts,
                    fileConflicts,
                    reusedDirs,
                    localChgFinder,
                    bSkipWarnings);
            }
        }
    }
}
