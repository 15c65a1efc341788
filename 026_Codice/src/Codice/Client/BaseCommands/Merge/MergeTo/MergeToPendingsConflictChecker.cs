/*
 * Walks the mount tree from the root before a workspace-less merge is finished, and throws
 * CmClientException if any mount still has work left. Work is left when a mount has unsolved
 * directory conflicts, or file conflicts with no entry in MergeSolvedFileConflicts. Writable xlink
 * conflicts among the solved conflicts are descended into before their parent mount is checked, so
 * the deepest pending mount is reported first.
 */
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands.Merge.MergeTo
{
    internal static class MergeToPendingsConflictChecker
    {
        internal static void CheckMergeToPendingConflicts(
            MergeSource mergeSource,
            MergeResult mergeResult,
            MergeConflictArray solvedConflicts,
            MergeSolvedFileConflicts solvedFileConflicts)
        {
            CheckMountPendingConflicts(
                MountPointId.NOT_LOADED_ROOT,
                mergeSource,
                mergeResult,
                solvedConflicts,
                solvedFileConflicts);
        }

        static void CheckMountPendingConflicts(
            MountPointId mount,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MergeConflictArray solvedConflicts,
            MergeSolvedFileConflicts solvedFileConflicts)
        {
            // Only writable xlink conflicts in the solved list lead into child mounts; other
            // conflict kinds are ignored here.
            for (int i = 0; i < solvedConflicts.Count; i++)
            {
                ClientWritableXlinkConflict wXlinkConflict = 
                    solvedConflicts[i] as ClientWritableXlinkConflict;

                if (wXlinkConflict == null)
                    continue;

                // The child mount id is built from the xlink GUID and the parent id, and it has to
                // match the ids used when file resolutions were recorded.
                MountPointId xlinkMount = MountPointId.BuildForXlink(
                    wXlinkConflict.Src.Xlink.GUID,
                    mount);

                CheckMountPendingConflicts(
                    xlinkMount,
                    wXlinkConflict.XlinkMergeSource,
                    wXlinkConflict.XlinkMergeResult,
                    wXlinkConflict.ResolvedConflicts,
                    solvedFileConflicts);
            }

            // Directory conflicts are checked before file conflicts, so a mount with both reports
            // the directory error key.
            if (ContainsPendingDirectoryConflicts(mergeResult.ResultConflicts))
                throw new CmClientException("MERGE_TO_PENDING_DIRECTORY_CONFLICTS");

            if (ContainsPendingFileConflicts(
                    mount,
                    mergeResult.ResultConflicts,
                    solvedFileConflicts))
            {
                throw new CmClientException("MERGE_TO_PENDING_FILE_CONFLICTS");
            }
        }

        static bool ContainsPendingDirectoryConflicts(MergeTreeResult resultConflicts)
        {
            return resultConflicts.GetUnsolvedDirectoryConflicts().Count > 0;
        }

        static bool ContainsPendingFileConflicts(
            MountPointId mount,
            MergeTreeResult resultConflicts,
            MergeSolvedFileConflicts solvedFileConflicts)
        {
            // Returns true at the first file conflict whose destination item has no recorded
            // resolution for this mount. An empty list returns false.
            foreach (FileConflict fileConflict in resultConflicts.FileConflicts)
            {
                if (!solvedFileConflicts.IsResolved(
                        mount, fileConflict.Dst.RevInfo.ItemId))
                    return true;
            }
            return false;
        }
    }
}
