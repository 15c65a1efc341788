/*
 * Prunes, in place, the merge result of applying a shelveset so that only entries touching a
 * requested set of paths remain, recursing into resolved writable xlink conflicts for paths under
 * their mounts. Requested paths are full paths. They are split between the current mount and xlink
 * mounts by path prefix, turned into mount-relative paths, and each conflict, warning and
 * difference list is filtered against that set. Every match is recorded in an applied set. A
 * requested path that matched nothing raises a path-not-found error, as does a path outside the
 * mount or a missing merge result.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands.Merge
{
    public static class FilterShelveToApply
    {
        /// <summary>
        /// A null or empty path list means no filtering; otherwise the usage event is tracked
        /// before filtering starts.
        /// </summary>
        public static void Filter(
            MountPointWithPath mount,
            MergeTreeResult merges,
            List<string> pathsToApply)
        {
            if (pathsToApply == null || pathsToApply.Count == 0)
            {
                return;
            }

            TrackFeatureUseEvent.For(mount.RepSpec, "apply filtered shelveset");

            // Works on a copy because FilterMountPaths and the xlink step remove paths from the
            // list, and the caller's list must stay intact.
            List<string> mountRelativePathsToApply = new List<string>(pathsToApply);

            // On the root mount every path belongs to this mount, so no prefix split is needed.
            if (mount.IsRoot)
            {
                FilterMerges(mount, merges, mountRelativePathsToApply);
                return;
            }

            // FilterMountPaths moves the paths under this mount into the returned list, so
            // anything left in the copy lies outside this mount.
            List<string> mountPathsToApply = FilterMountPaths(mount, mountRelativePathsToApply);

            // It can happen that some paths to apply are in a different mount
            if (mountRelativePathsToApply.Count > 0)
            {
                // Only the first stray path is reported.
                throw BuildPathNotFoundError(mountRelativePathsToApply[0]);
            }

            FilterMerges(mount, merges, mountPathsToApply);
        }

        static void FilterMerges(
            MountPointWithPath mount,
            MergeTreeResult merges,
            List<string> mountPathsToApply)
        {
            // Callers always pass at least one path. A missing merge result cannot hold any of
            // them, so the first one is reported as not found.
            if (merges == null)
            {
                throw BuildPathNotFoundError(mountPathsToApply[0]);
            }

            // Xlink conflicts go first because they take their own paths out of mountPathsToApply;
            // only the paths left afterwards are looked up in this mount's lists.
            FilterWritableConflictsMerges(
                mount,
                merges.WritableXlinkConflicts,
                mountPathsToApply);

            // When every path belonged to a linked repository, nothing here is kept: every
            // remaining list is pruned to empty.
            HashSet<string> relativePathsToApply = GetRelativePathsToApply(
                 mount,
                 mountPathsToApply);

            // Collects every requested path that a kept entry matched. The filters below only add
            // to this set and decide from the requested set alone, so their order does not change
            // what is kept.
            HashSet<string> relativePathsApplied = new HashSet<string>(
                PathHelper.GetPathComparer());

            FilterDifferences(
                merges.AddDependencies,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.AddMoveConflicts,
                relativePathsToApply,
                relativePathsApplied);

            FilterDifferences(
                merges.AddsToApply,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.ChangeDeleteConflicts,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.CyleMoveConflicts,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.DeleteChangeConflicts,
                relativePathsToApply,
                relativePathsApplied);

            FilterDeleteDeleteWarning(
                merges.DeleteDeleteWarnings,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.DeleteMoveConflicts,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.DeleteMoveSourceConflicts,
                relativePathsToApply,
                relativePathsApplied);

            FilterDifferences(
                merges.DeletesToApply,
                relativePathsToApply,
                relativePathsApplied);

            FilterDifferences(
                merges.DestinationMoves,
                relativePathsToApply,
                relativePathsApplied);

            FilterDifferences(
                merges.DiscardedAddsWarnings,
                relativePathsToApply,
                relativePathsApplied);

            FilterDifferences(
                merges.DiscardedChangedsWarnings,
                relativePathsToApply,
                relativePathsApplied);

            FilterDifferences(
                merges.DiscardedDeletesWarnings,
                relativePathsToApply,
                relativePathsApplied);

            FilterDifferences(
                merges.DiscardedFSProtectionsWarnings,
                relativePathsToApply,
                relativePathsApplied);

            FilterDifferences(
                merges.DiscardedMovesWarnings,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.DivergentMoveConflicts,
                relativePathsToApply,
                relativePathsApplied);

           FilterDirectoryConflicts(
                merges.EvilTwins,
                relativePathsToApply,
                relativePathsApplied);

            FilterFileConflicts(
                merges.FileConflicts,
                relativePathsToApply,
                relativePathsApplied);

            FilterFileConflicts(
                merges.FilesModifiedOnSource,
                relativePathsToApply,
                relativePathsApplied);

            FilterDifferences(
                merges.FSProtectionsToApply,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.LoadedTwiceConflicts,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.MoveAddConflicts,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.MoveDeleteConflicts,
                relativePathsToApply,
                relativePathsApplied);

            FilterDifferences(
                merges.MoveDependencies,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.MovedEvilTwins,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.MoveSourceDeleteConflicts,
                relativePathsToApply,
                relativePathsApplied);

            FilterDifferences(
                merges.MovesToApply,
                relativePathsToApply,
                relativePathsApplied);

            FilterPathInConflictWarning(
                merges.PathInConflicWarnings,
                relativePathsToApply,
                relativePathsApplied);

            FilterDirectoryConflicts(
                merges.ReadonlyXlinkConflicts,
                relativePathsToApply,
                relativePathsApplied);

            FilterDifferences(
                merges.SourceMoves,
                relativePathsToApply,
                relativePathsApplied);

            // Runs last, once every list has had the chance to mark its paths as applied.
            CheckNotFoundPaths(
                mount,
                relativePathsToApply,
                relativePathsApplied);
        }

        /// <summary>
        /// Walks backwards so RemoveAt keeps the indices of unvisited entries valid. Unresolved
        /// conflicts are dropped before their paths are split off, so paths under them stay in the
        /// parent list and are looked up among this mount's entries. A resolved conflict whose
        /// mount owns no requested path is dropped; otherwise its own merge result is filtered
        /// recursively with the xlink mount.
        /// </summary>
        static void FilterWritableConflictsMerges(
            MountPointWithPath mount,
            MergeConflictArray writableXlinkConflicts,
            List<string> mountPathsToApply)
        {
            for (int i = writableXlinkConflicts.Count - 1; i >= 0; i--)
            {
                ClientWritableXlinkConflict wConflict =
                    (ClientWritableXlinkConflict)writableXlinkConflicts[i];

                if (!wConflict.IsResolved())
                {
                    writableXlinkConflicts.RemoveAt(i);
                    continue;
                }

                MountPointWithPath xlinkMount = XlinkMountPointBuilder
                    .BuildXlinkMountPointWithServerPath(wConflict, mount);

                List<string> xlinkPathsToApply = FilterMountPaths(
                    xlinkMount,
                    mountPathsToApply);

                if (xlinkPathsToApply.Count == 0)
                {
                    writableXlinkConflicts.RemoveAt(i);
                    continue;
                }

                FilterMerges(
                    xlinkMount,
                    wConflict.XlinkMergeResult.ResultConflicts,
                    xlinkPathsToApply);
            }
        }

        /// <summary>
        /// Throws for the first requested path, in set order, that no entry matched, and reports it
        /// as a full path built from the mount.
        /// </summary>
        static void CheckNotFoundPaths(
            MountPointWithPath mount,
            HashSet<string> mountRelativePathsToApply,
            HashSet<string> mountRelativePathsApplied)
        {
            foreach (string path in mountRelativePathsToApply)
            {
                if (mountRelativePathsApplied.Contains(path))
                {
                    continue;
                }

                throw BuildPathNotFoundError(mount.GetFullCmPath(path));
            }
        }

        static Exception BuildPathNotFoundError(string path)
        {
            return new Exception(
                string.Format(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.PathNotFound), path));
        }

        /// <summary>
        /// A warning is kept when either its source delete or its destination delete touches a
        /// requested path; the second check is skipped once the first one matches.
        /// </summary>
        static void FilterDeleteDeleteWarning(
            ArrayList deleteDeleteWarnings,
            HashSet<string> pathsToApply,
            HashSet<string> pathsApplied)
        {
            for (int i = deleteDeleteWarnings.Count - 1; i >= 0; i--)
            {
                DeleteDeleteWarning warn = (DeleteDeleteWarning)deleteDeleteWarnings[i];

                if (IsDifferenceToApply(warn.SrcDelete, pathsToApply, pathsApplied) ||
                    IsDifferenceToApply(warn.DstDelete, pathsToApply, pathsApplied))
                {
                    continue;
                }

                deleteDeleteWarnings.RemoveAt(i);
            }
        }

        static void FilterPathInConflictWarning(
            ArrayList pathInConflicWarnings,
            HashSet<string> pathsToApply,
            HashSet<string> pathsApplied)
        {
            for (int i = pathInConflicWarnings.Count - 1; i >= 0; i--)
            {
                PathInConflictWarning conflict = (PathInConflictWarning)pathInConflicWarnings[i];

                if (IsDifferenceToApply(conflict.Diff, pathsToApply, pathsApplied))
                {
                    continue;
                }

                pathInConflicWarnings.RemoveAt(i);
            }
        }

        static void FilterFileConflicts(
            MergeConflictArray fileConflicts,
            HashSet<string> pathsToApply,
            HashSet<string> pathsApplied)
        {
            for (int i = fileConflicts.Count - 1; i >= 0; i--)
            {
                FileConflict conflict = (FileConflict)fileConflicts[i];

                if (IsFileConflictToApply(conflict, pathsToApply, pathsApplied))
                {
                    continue;
                }

                fileConflicts.RemoveAt(i);
            }
        }

        static void FilterDirectoryConflicts(
            MergeConflictArray dirConflicts,
            HashSet<string> pathsToApply,
            HashSet<string> pathsApplied)
        {
            for (int i = dirConflicts.Count - 1; i >= 0; i--)
            {
                DirectoryConflict conflict = (DirectoryConflict)dirConflicts[i];

                if (IsDirectoryConflictToApply(conflict, pathsToApply, pathsApplied))
                {
                    continue;
                }

                dirConflicts.RemoveAt(i);
            }
        }

        static void FilterDifferences<T>(
            List<T> diffs,
            HashSet<string> pathsToApply,
            HashSet<string> pathsApplied)
            where T : Difference
        {
            // Scans from the end, like the other filters, so RemoveAt does not shift entries still
            // to be visited.
            for (int i = diffs.Count - 1; i >= 0; i--)
            {
                T diff = diffs[i];

                if (IsDifferenceToApply(diff, pathsToApply, pathsApplied))
                {
                    continue;
                }

                diffs.RemoveAt(i);
            }
        }

        static bool IsDirectoryConflictToApply(
            DirectoryConflict conflict,
            HashSet<string> pathsToApply,
            HashSet<string> pathsApplied)
        {
            // Both sides are evaluated before combining so that each records its paths as applied.
            // Short-circuiting could leave a requested path matched only by the source side
            // unrecorded, and if no other entry matched it, CheckNotFoundPaths would report it as
            // not found.
            bool isDstToApply = IsDifferenceToApply(conflict.DstDiff, pathsToApply, pathsApplied);
            bool isSrcToApply = IsDifferenceToApply(conflict.SrcDiff, pathsToApply, pathsApplied);

            return isDstToApply || isSrcToApply;
        }

        static bool IsFileConflictToApply(
            FileConflict conflict,
            HashSet<string> pathsToApply,
            HashSet<string> pathsApplied)
        {
            // The source side is checked first. The destination side may be null and is not
            // examined once the source matches.
            if (IsDifferenceToApply(conflict.SrcDiff, pathsToApply, pathsApplied))
                return true;

            return conflict.DstDiff == null ? false :
                IsDifferenceToApply(conflict.DstDiff, pathsToApply, pathsApplied);
        }

        /// <summary>
        /// Matches a difference by its path, or, for a move, also by its source path. When the
        /// destination matches, the move's source path is marked applied too. For a move from /a to
        /// /b, requesting /b records both /b and /a; requesting only /a records /a and still keeps
        /// the move.
        /// </summary>
        static bool IsDifferenceToApply(
            Difference diff,
            HashSet<string> pathsToApply,
            HashSet<string> pathsApplied)
        {
            if (pathsToApply.Contains(diff.Path))
            {
                pathsApplied.Add(diff.Path);

                if (diff.Status == Difference.DiffNodeStatus.Moved)
                    pathsApplied.Add(((DiffMoved)diff).SrcPath);

                return true;
            }

            if (diff.Status != Difference.DiffNodeStatus.Moved)
                return false;

            string moveSrcPath = ((DiffMoved)diff).SrcPath;

            if (!pathsToApply.Contains(moveSrcPath))
                return false;

            pathsApplied.Add(moveSrcPath);

            return true;
        }

        /// <summary>
        /// A match needs the mount path followed by a slash, so for mount /lib the path /lib/a.c is
        /// moved but /libx/a.c and /lib itself stay. The scan runs backwards for safe removal, so
        /// the result comes out in reverse input order.
        /// </summary>
        static List<string> FilterMountPaths(
            MountPointWithPath mount,
            List<string> paths)
        {
            // This method removes and return the paths from the specified list
            // with the specified mount

            List<string> result = new List<string>();

            if (paths == null || paths.Count == 0)
                return result;

            string mountPath = mount.MountPath + "/";
            StringComparison pathComparison = PathHelper.GetPathComparison();

            for (int i = paths.Count - 1; i >= 0; i--)
            {
                string path = paths[i];

                if (!path.StartsWith(mountPath, pathComparison))
                {
                    continue;
                }

                result.Add(path);
                paths.RemoveAt(i);
            }

            return result;
        }

        static HashSet<string> GetRelativePathsToApply(
            MountPointWithPath mount,
            List<string> mountPathsToApply)
        {
            // On the root mount the requested paths are used unchanged; on other mounts each one
            // is converted to a path relative to the mount. The set uses the PathHelper comparer,
            // in line with the comparison used by FilterMountPaths.
            if (mount.IsRoot)
                return new HashSet<string>(mountPathsToApply, PathHelper.GetPathComparer());

            HashSet<string> paths = new HashSet<string>(PathHelper.GetPathComparer());
            foreach (string path in mountPathsToApply)
                paths.Add(mount.GetRelativeCmPath(path));

            return paths;
        }
    }
}
