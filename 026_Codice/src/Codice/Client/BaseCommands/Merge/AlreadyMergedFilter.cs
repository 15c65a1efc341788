/*
 * Removes from a merge result's conflict and difference lists every entry that the stored merge
 * progress already records for the given mount point. ApplyFilter takes one MergeProgressChecker
 * from the StoreMergeProgress and runs it over each directory conflict list, both file conflict
 * lists and the four difference lists. Writable xlink conflicts are filtered the same way. Each
 * resolved one that remains then has its own nested merge result filtered by a recursive
 * ApplyFilter call, at a mount point built for that xlink. Every list is changed in place, so the
 * caller's MergeResult holds the filtered state afterwards.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using static Codice.CM.Common.Merge.ConflictPath;
using Codice.CM.Common.Serialization;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    static class AlreadyMergedFilter
    {
        /// <summary>
        /// Returns without changes when there is no merge result or it has no conflict data.
        /// Otherwise the checker is fetched once and shared by all the flat list filters below. The
        /// writable xlink step gets the store itself, because its recursion needs it.
        /// </summary>
        public static void ApplyFilter(
            WorkspaceInfo wkInfo,
            StoreMergeProgress storeMergeProgress,
            MergeSource source,
            MergeResult merges,
            MountPoint mount)            
        {
            if (merges == null)
                return;

            if (merges.ResultConflicts == null)
                return;

            MergeProgressChecker mergeProgressChecker =
                storeMergeProgress.GetMergeProgressChecker();

            FilterDirectoryConflictList(
                mount, merges.ResultConflicts.DivergentMoveConflicts,
                mergeProgressChecker);

            FilterDirectoryConflictList(
                mount, merges.ResultConflicts.CyleMoveConflicts,
                mergeProgressChecker);

            FilterDirectoryConflictList(
                mount, merges.ResultConflicts.EvilTwins,
                mergeProgressChecker);

            FilterDirectoryConflictList(
                mount, merges.ResultConflicts.MovedEvilTwins,
                mergeProgressChecker);

            FilterDirectoryConflictList(
                mount, merges.ResultConflicts.AddMoveConflicts,
                mergeProgressChecker);

            FilterDirectoryConflictList(
                mount, merges.ResultConflicts.MoveAddConflicts,
                mergeProgressChecker);

            FilterDirectoryConflictList(
                mount, merges.ResultConflicts.ChangeDeleteConflicts,
                mergeProgressChecker);

            FilterDirectoryConflictList(
                mount, merges.ResultConflicts.MoveDeleteConflicts,
                mergeProgressChecker);

            FilterDirectoryConflictList(
                mount, merges.ResultConflicts.DeleteChangeConflicts,
                mergeProgressChecker);

            FilterDirectoryConflictList(
                mount, merges.ResultConflicts.DeleteMoveConflicts,
                mergeProgressChecker);

            FilterDirectoryConflictList(
                mount, merges.ResultConflicts.LoadedTwiceConflicts,
                mergeProgressChecker);

            FilterDirectoryConflictList(
                mount, merges.ResultConflicts.ReadonlyXlinkConflicts,
                mergeProgressChecker);

            // This step runs between the directory lists and the file lists and can descend into
            // nested xlink merges, so it can go several levels deep before the file conflicts of
            // this level are filtered.
            FilterWritableXlinlConflictList(
                wkInfo, storeMergeProgress,
                mount, merges.ResultConflicts.WritableXlinkConflicts);

            FilterFileConflictList(
                mount, merges.ResultConflicts.FileConflicts,
                mergeProgressChecker);

            FilterFileConflictList(
                mount, merges.ResultConflicts.FilesModifiedOnSource,
                mergeProgressChecker);

            FilterDifferencesList(
                mount, merges.ResultConflicts.AddsToApply,
                mergeProgressChecker);

            FilterDifferencesList(
                mount, merges.ResultConflicts.MovesToApply,
                mergeProgressChecker);

            FilterDifferencesList(
                mount, merges.ResultConflicts.DeletesToApply,
                mergeProgressChecker);

            FilterDifferencesList(
                mount, merges.ResultConflicts.FSProtectionsToApply,
                mergeProgressChecker);
        }

        /// <summary>
        /// Handles writable xlink conflicts in two passes: it first drops the ones the progress
        /// checker already holds for this mount, then recurses into each resolved survivor's own
        /// merge result.
        /// </summary>
        static void FilterWritableXlinlConflictList(
            WorkspaceInfo wkInfo,
            StoreMergeProgress storeMergeProgress,
            MountPoint mount,
            MergeConflictArray writableXlinkConflictList)
        {
            // This takes a fresh checker from the store instead of reusing the one ApplyFilter
            // fetched, so each recursion level asks the store directly.
            List<DirectoryConflict> excludedConflictList =
                GetDirectoryConflictsToExclude(
                    mount, writableXlinkConflictList,
                    storeMergeProgress.GetMergeProgressChecker());

            // Excluded conflicts are gathered first and removed afterwards, so the list is not
            // modified while it is being enumerated.
            foreach (DirectoryConflict directoryConflict in excludedConflictList)
            {
                ClientWritableXlinkConflict xlinkConflict =
                    (ClientWritableXlinkConflict)directoryConflict;
                writableXlinkConflictList.Remove(xlinkConflict);
            }

            // Only resolved xlink conflicts are descended into. The nested ApplyFilter returns at
            // once if the conflict carries no merge result.
            foreach (object obj in writableXlinkConflictList)
            {
                ClientWritableXlinkConflict xlinkConflict =
                    (ClientWritableXlinkConflict)obj;
                if (!xlinkConflict.IsResolved())
                    continue;

                // Paths inside the xlinked repository are checked against a mount point derived
                // from this conflict and the parent mount, not against the parent mount itself.
                MountPoint xlinkMount =
                    XlinkMountPointBuilder.BuildXlinkMountPoint(
                        xlinkConflict, mount);

                ApplyFilter(
                    wkInfo, storeMergeProgress,
                    xlinkConflict.XlinkMergeSource,
                    xlinkConflict.XlinkMergeResult,
                    xlinkMount);
            }
        }

        /// <summary>
        /// Uses the same collect-then-remove order as the xlink pass. A null list yields nothing to
        /// remove, so nothing is touched.
        /// </summary>
        static void FilterDirectoryConflictList(
            MountPoint mount,
            MergeConflictArray directoryConflictList,
            MergeProgressChecker mergeProgressChecker)
        {
            List<DirectoryConflict> excludedConflictList =
                GetDirectoryConflictsToExclude(
                    mount, directoryConflictList, mergeProgressChecker);

            foreach (DirectoryConflict directoryConflict in excludedConflictList)
                directoryConflictList.Remove(directoryConflict);
        }

        static void FilterFileConflictList(
            MountPoint mount,
            MergeConflictArray fileConflictList,
            MergeProgressChecker mergeProgressChecker)
        {
            System.Collections.IList excludedConflictList =
                GetFileConflictsToExclude(
                    mount, fileConflictList, mergeProgressChecker);

            foreach (FileConflict fileConflict in excludedConflictList)
            {
                fileConflictList.Remove(fileConflict);
            }
        }

        /// <summary>
        /// Walks from the end so that RemoveAt never shifts an element that is still to be visited.
        /// For example, with [a, b, c] and b excluded: index 2 keeps c, index 1 removes b (c moves
        /// to index 1, already seen), and index 0 keeps a.
        /// </summary>
        static void FilterDifferencesList<T>(
            MountPoint mount,
            List<T> differencesList,
            MergeProgressChecker mergeProgressChecker)
                where T : Difference
        {
            for (int idx = differencesList.Count - 1; idx >= 0; idx--)
                if (IsExcluded(mount, differencesList[idx], mergeProgressChecker))
                    differencesList.RemoveAt(idx);
        }

        /// <summary>
        /// Returns an empty list for a null conflict list, so the caller's removal loop simply does
        /// nothing.
        /// </summary>
        static List<DirectoryConflict> GetDirectoryConflictsToExclude(
            MountPoint mount,
            MergeConflictArray directoryConflictList,
            MergeProgressChecker mergeProgressChecker)
        {
            List<DirectoryConflict> result =
                new List<DirectoryConflict>();

            if (directoryConflictList == null)
                return result;

            foreach (DirectoryConflict conflict in directoryConflictList)
                if (IsExcluded(mount, conflict, mergeProgressChecker))
                    result.Add(conflict);

            return result;
        }

        /// <summary>
        /// Same as the directory version but typed for FileConflict. It is returned as a
        /// non-generic IList, which the caller enumerates with a FileConflict cast.
        /// </summary>
        static System.Collections.IList GetFileConflictsToExclude(
            MountPoint mount,
            MergeConflictArray fileConflictList,
            MergeProgressChecker mergeProgressChecker)
        {
            List<FileConflict> result = new List<FileConflict>();

            if (fileConflictList == null)
                return result;

            foreach (FileConflict conflict in fileConflictList)
                if (IsExcluded(mount, conflict, mergeProgressChecker))
                    result.Add(conflict);

            return result;
        }

        /// <summary>
        /// An element is excluded exactly when the progress checker already contains it for this
        /// mount. The three overloads differ only in element type, so the matching Contains
        /// overload is chosen at compile time.
        /// </summary>
        static bool IsExcluded(
            MountPoint mount,
            DirectoryConflict directoryConflict,
            MergeProgressChecker mergeProgressChecker)
        {
            return mergeProgressChecker.Contains(
                mount, directoryConflict);
        }

        static bool IsExcluded(
            MountPoint mount,
            FileConflict fileConflict,
            MergeProgressChecker mergeProgressChecker)
        {
            return mergeProgressChecker.Contains(
                mount, fileConflict);
        }

        static bool IsExcluded(
            MountPoint mount,
            Difference difference,
            MergeProgressChecker mergeProgress)
        {
            return mergeProgress.Contains(
                mount, difference);
        }
    }
}
