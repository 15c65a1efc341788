/*
 * Narrows a merge result to the conflicts on a given set of workspace paths. The public entry
 * copies the paths and hands them to a recursive step. That step first takes the paths lying under
 * the current mount. Each resolved writable Xlink conflict then claims the paths under its own
 * mount by filtering its nested merge result. Finally only the file conflicts whose source or
 * destination path matches a remaining path are kept. Paths claimed at one level are removed from
 * the shared list, and with throwOnPathNotFound set, a path left without a matching conflict
 * raises a localized path-not-found error.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Merge
{
    public class MergeResultFilter
    {
        public static MergeResult FilterChangedOnSourceAndDestination(
            MergeResult merges,
            MountPointWithPath mount,
            List<String> paths,
            Boolean throwOnPathNotFound)
        {
            // No paths yields null, not the unfiltered result.
            if (paths == null || paths.Count == 0)
                return null;

            // The recursion removes claimed paths from this list, so working on a copy leaves the
            // caller's list untouched.
            List<String> pendingPaths = new List<String>(paths);

            return DoFilterChangedOnSourceAndDestination(
                merges, mount, pendingPaths, throwOnPathNotFound, PathHelper.GetPathComparison());
        }

        static MergeResult DoFilterChangedOnSourceAndDestination(
            MergeResult merges,
            MountPointWithPath mount,
            List<string> pendingPaths,
            bool throwOnPathNotFound,
            StringComparison comparison)
        {
            MergeResult filteredMerges = new MergeResult();

            // The ancestors and status are carried over as they are; only the conflicts are
            // filtered.
            filteredMerges.AncestorCsetIds = merges.AncestorCsetIds;
            filteredMerges.ResultStatus = merges.ResultStatus;

            var mountedlastPendingPath = FilterMountedRelativePaths(mount, pendingPaths, comparison);

            // With no conflicts at all, any path under this mount counts as not found, and only
            // the first such path is reported.
            if (MergeConflictsAre.Empty(merges))
            {
                if (throwOnPathNotFound && mountedlastPendingPath.Count != 0)
                {
                    ThrowPathNotFound(mountedlastPendingPath[0], mount);
                }

                filteredMerges.ResultConflicts = null;
                return filteredMerges;
            }

            // File conflicts are filtered through filteredMerges.ResultConflicts, while the Xlink
            // step below reads the Xlink conflicts of the input result.
            filteredMerges.ResultConflicts =
                merges.ResultConflicts.Clone() as MergeTreeResult;

            // Xlinks are handled first so that paths inside an Xlink leave mountedlastPendingPath
            // before file conflicts are matched here. Otherwise those paths would find no conflict
            // at this level and could trigger the not-found error.
            FilterWritableXlinkConflicts(
                merges.ResultConflicts.WritableXlinkConflicts,
                mountedlastPendingPath, mount, throwOnPathNotFound, comparison);

            FilterFileConflictList(
                filteredMerges.ResultConflicts.FileConflicts,
                mountedlastPendingPath, mount, throwOnPathNotFound, comparison);

            return filteredMerges;
        }

        static void FilterWritableXlinkConflicts(
            MergeConflictArray writableConflicts,
            List<string> pendingPaths,
            MountPointWithPath mount,
            bool throwOnPathNotFound,
            StringComparison comparison)
        {
            if (writableConflicts == null || writableConflicts.Count == 0)
                return;

            foreach (ClientWritableXlinkConflict xlinkConflict in writableConflicts)
            {
                // Only resolved Xlink conflicts are filtered; the others keep their
                // XlinkMergeSubSetResult unchanged.
                if (!xlinkConflict.IsResolved())
                    continue;

                // Recurses with the Xlink's own mount, built from this mount, and with the same
                // list, from which the recursion removes the paths it claims.
                xlinkConflict.XlinkMergeSubSetResult = DoFilterChangedOnSourceAndDestination(
                    xlinkConflict.XlinkMergeResult,
                    XlinkMountPointBuilder.BuildXlinkMountPointWithServerPath(xlinkConflict, mount),
                    pendingPaths, throwOnPathNotFound, comparison);
            }
        }

        static List<string> FilterMountedRelativePaths(
            MountPointWithPath mount,
            List<String> pendingPaths,
            StringComparison comparison)
        {
            // mount a dir in the middle of the wk to mount /trunk ==> wk/dir/trunk
            // aka ==> fileRevPair.path.StartsWith(wk/dir + "/") ==> file=WK/dir/trunk/foo.cs mountPath=WK/dir

            List<string> mountedPendingPath = new List<string>();

            // Returns a new empty list, not the input, when nothing is pending.
            if (pendingPaths == null || pendingPaths.Count == 0)
                return mountedPendingPath;

            // A root mount claims every path and returns the same list instance without removing
            // anything, so later removals by Xlinks act on that list directly.
            if (mount.IsRoot)
                return pendingPaths;

            // The trailing slash stops a sibling such as "wk/dirX/a.cs" from matching the mount
            // path "wk/dir".
            String mountPath = mount.MountPath + "/";

            // Walking backwards keeps RemoveAt from shifting entries not yet visited; as a result
            // the claimed paths come out in reverse order.
            for (int i = pendingPaths.Count - 1; i >= 0; --i)
            {
                string pendingPath = pendingPaths[i];

                if (!pendingPath.StartsWith(mountPath, comparison))
                    continue;

                mountedPendingPath.Add(pendingPath);
                pendingPaths.RemoveAt(i);
            }

            return mountedPendingPath;
        }

        static void FilterFileConflictList(
            MergeConflictArray allConflicts,
            List<String> paths,
            MountPointWithPath mount,
            Boolean throwOnPathNotFound,
            StringComparison comparison)
        {
            // With no file conflicts this returns before checking any path, so no not-found error
            // is raised here.
            if (allConflicts.Count == 0)
                return;

            List<FileConflict> filteredConflicts = new List<FileConflict>();

            // Kept conflicts follow the order of the paths, and two paths matching the same
            // conflict add it twice.
            foreach (String path in paths)
            {
                FileConflict fileConflict = GetFileConflictByPath(allConflicts, path, mount, comparison);

                if (fileConflict == null && throwOnPathNotFound)
                    ThrowPathNotFound(path, mount);

                if (fileConflict != null)
                    filteredConflicts.Add(fileConflict);
            }
            // The array contents are replaced in place, so the result object holding this array
            // carries the filtered list.
            allConflicts.Clear();
            allConflicts.AddRange(filteredConflicts);
        }

        static FileConflict GetFileConflictByPath(
            MergeConflictArray allConflicts,
            String path,
            MountPointWithPath mount,
            StringComparison comparison)
        {
            // The workspace path becomes a repository path relative to the mount and is compared
            // with both sides of each conflict; the first conflict matching either side wins.
            String cmPath = mount.GetRelativeCmPath(path);

            foreach (FileConflict fileConflict in allConflicts)
            {
                if (cmPath.Equals(fileConflict.Dst.Path, comparison) ||
                    cmPath.Equals(fileConflict.Src.Path, comparison))
                {
                    return fileConflict;
                }
            }
            return null;
        }

        static void ThrowPathNotFound(String path, MountPointWithPath mount)
        {
            // The message shows the full repository path built from the mount, not the workspace
            // path that was given.
            throw new Exception(String.Format(
                 BaseCommandsLocalization.GetString(
                     BaseCommandsLocalization.Name.PathNotFound),
                 mount.GetFullCmPath(path)));
        }
    }
}
