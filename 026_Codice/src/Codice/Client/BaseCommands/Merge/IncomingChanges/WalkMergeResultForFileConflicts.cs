/*
 * Collects file conflicts per mount point from a merge result and its nested writable xlink
 * merges, starting at the workspace root mount. Each mount that has file conflicts adds one entry.
 * Conflicts from the optional subset result go to a second list in the same way. The walk recurses
 * into each resolved writable xlink conflict that carries a source and a result, and gives it a
 * mount id built from the xlink GUID under the parent mount.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Merge;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands.Merge.IncomingChanges
{
    public static class WalkMergeResultForFileConflicts
    {
        /// <summary>
        /// Both lists are always created, so callers get empty lists rather than null. The subset
        /// list is returned through the out parameter.
        /// </summary>
        public static List<FileConflictsPerMount> Walk(
            MergeSource mergeSource, MergeResult mergeResult,
            MergeResult mergeResultSubset,
            out List<FileConflictsPerMount> conflictInSubset)
        {
            var conflicts = new List<FileConflictsPerMount>();
            conflictInSubset = new List<FileConflictsPerMount>();

            DoWalk(MountPointId.WORKSPACE_ROOT, mergeSource,
                mergeResult, mergeResultSubset, conflicts, conflictInSubset);

            return conflicts;
        }

        static void DoWalk(MountPointId mountId, MergeSource mergeSource,
            MergeResult mergeResult, MergeResult mergeResultSubset,
            List<FileConflictsPerMount> result,
            List<FileConflictsPerMount> conflictInSubset)
        {
            // A null conflict tree stops the walk for this mount and for all xlinks below it.
            if (mergeResult.ResultConflicts == null)
                return;

            if (mergeResult.ResultConflicts.FileConflicts != null
                && mergeResult.ResultConflicts.FileConflicts.Count > 0)
            {
                result.Add(new FileConflictsPerMount()
                {
                    MountId = mountId,
                    FileConflicts = Cast(mergeResult.ResultConflicts.FileConflicts),
                    AncestorCsetIds = mergeResult.AncestorCsetIds,
                    SourceCsetId = mergeSource.srcCsetId,
                    DestinationCsetId = mergeSource.dstCsetId
                });
            }

            // The subset may be null at any level. Its entries still take their ancestor ids from
            // the full mergeResult.
            if (mergeResultSubset != null
                && mergeResultSubset.ResultConflicts != null
                && mergeResultSubset.ResultConflicts.FileConflicts != null
                && mergeResultSubset.ResultConflicts.FileConflicts.Count > 0)
            {
                conflictInSubset.Add(new FileConflictsPerMount()
                {
                    MountId = mountId,
                    FileConflicts = Cast(mergeResultSubset.ResultConflicts.FileConflicts),
                    AncestorCsetIds = mergeResult.AncestorCsetIds,
                    SourceCsetId = mergeSource.srcCsetId,
                    DestinationCsetId = mergeSource.dstCsetId
                });
            }

            // Nested xlinks are walked with their own source and results. The subset passed down
            // may be null, which the check above handles.
            foreach (ClientWritableXlinkConflict writableXlinkConflict
                in mergeResult.ResultConflicts.WritableXlinkConflicts)
            {
                if (!writableXlinkConflict.IsResolved())
                    continue; //it will be deleted

                // Resolved conflicts without merge data have nothing to walk.
                if (writableXlinkConflict.XlinkMergeSource == null
                    || writableXlinkConflict.XlinkMergeResult == null)
                    continue;

                DoWalk(
                    BuildXlinkMountPoint(writableXlinkConflict, mountId),
                    writableXlinkConflict.XlinkMergeSource,
                    writableXlinkConflict.XlinkMergeResult,
                    writableXlinkConflict.XlinkMergeSubSetResult,
                    result, conflictInSubset);
            }
        }

        /// <summary>
        /// Copies the conflict array into a typed list. An element that is not a FileConflict
        /// throws an InvalidCastException.
        /// </summary>
        static List<FileConflict> Cast(MergeConflictArray array)
        {
            var result = new List<FileConflict>();
            foreach (FileConflict fconflict in array)
                result.Add(fconflict);
            return result;
        }

        static MountPointId BuildXlinkMountPoint(
            WritableXlinkConflict wXlinkConflict, MountPointId parentMount)
        {
            // A copy merge takes the xlink from the source side, and any other merge from the
            // destination side. This matches the choice made when mounts are gathered for the
            // merge.
            DiffXlinkChanged diff = wXlinkConflict.IsCopyMerge ?
                wXlinkConflict.Src : wXlinkConflict.Dst;

            return MountPointId.BuildForXlink(diff.Xlink.GUID, parentMount);
        }
    }
}
