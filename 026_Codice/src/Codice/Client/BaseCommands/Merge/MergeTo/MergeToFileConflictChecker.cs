/*
 * Reports whether a merge-to can proceed: every file conflict in the merge result, and in each
 * resolved writable xlink below it, must have a resolved result in solvedFileConflicts under the
 * matching mount id.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;

namespace Codice.Client.BaseCommands.Merge.MergeTo
{
    public static class MergeToFileConflictChecker
    {
        public static bool AreMergeToFileConflictsResolved(
            MergeResult mergeResult,
            MountPointId mountId,
            MergeSolvedFileConflicts solvedFileConflicts)
        {
            // A null result, or one without conflicts, counts as fully resolved.
            if (mergeResult == null
                || mergeResult.ResultConflicts == null)
                return true;

            foreach (FileConflict fileConflict in mergeResult.ResultConflicts.FileConflicts)
            {
                if (!solvedFileConflicts.IsResolved(mountId, fileConflict.Dst.RevInfo.ItemId))
                    return false;
            }

            foreach (ClientWritableXlinkConflict xlinkConflict in mergeResult.ResultConflicts.WritableXlinkConflicts)
            {
                // An unresolved xlink conflict, or one without a merge source, fails the whole
                // check.
                if (!xlinkConflict.IsResolved()
                    || xlinkConflict.XlinkMergeSource == null)
                    return false;

                // Recurses with the xlink's mount id, so nested file conflicts are looked up under
                // their own mount.
                if (!AreMergeToFileConflictsResolved(
                    xlinkConflict.XlinkMergeResult,
                    XlinkMountPointBuilder.BuildXlinkMountPointId(xlinkConflict, mountId),
                    solvedFileConflicts))
                    return false;
            }

            return true;
        }
    }
}
