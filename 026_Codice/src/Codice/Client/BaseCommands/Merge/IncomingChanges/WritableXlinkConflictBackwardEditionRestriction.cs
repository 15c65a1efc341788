/*
 * Rejects incoming changes when any nested writable xlink merge, at any depth, has the status
 * MergeNotNeededAlreadyConnected. It walks the xlink conflicts breadth-first, level by level, and
 * pairs each level's conflict tree with the path prefix built so far. The error names the xlink by
 * that prefix joined to its source path.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Merge;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge.IncomingChanges
{
    internal static class WritableXlinkConflictBackwardEditionRestriction
    {
        internal static void Check(
            MergeResult merges)
        {
            if (merges == null || merges.ResultConflicts == null)
                return;

            Queue<MergeTreeResultWithPath> bfs = new Queue<MergeTreeResultWithPath>();
            // The root level starts with an empty prefix, so top-level xlinks are reported by
            // their source path alone.
            bfs.Enqueue(new MergeTreeResultWithPath(merges.ResultConflicts, string.Empty));

            while (bfs.Count > 0)
            {
                MergeTreeResultWithPath mergeExtResult = bfs.Dequeue();
                foreach (ClientWritableXlinkConflict xlinkConflict in mergeExtResult.Conflicts.WritableXlinkConflicts)
                {
                    if (xlinkConflict.XlinkMergeResult == null)
                        continue;

                    if (IsBackwardEdition(xlinkConflict.XlinkMergeResult.ResultStatus))
                    {
                        throw new CmClientException(
                            "INCOMING_WXLINK_BACKWARD_EDITION_NOT_SUPPORTED",
                            mergeExtResult.ParentPath + xlinkConflict.Src.Path);
                    }

                    // Without nested conflicts there is nothing deeper to check for this xlink.
                    if (xlinkConflict.XlinkMergeResult.ResultConflicts == null)
                        continue;

                    bfs.Enqueue(new MergeTreeResultWithPath(
                        xlinkConflict.XlinkMergeResult.ResultConflicts,
                        mergeExtResult.ParentPath + xlinkConflict.Src.Path));
                }
            }
        }

        static bool IsBackwardEdition(
            MergeResultStatus status)
        {
            return status == MergeResultStatus.MergeNotNeededAlreadyConnected;
        }

        /// <summary>
        /// Pairs a conflict tree with the path of the xlink that contains it, so that nested errors
        /// report a full path.
        /// </summary>
        struct MergeTreeResultWithPath
        {
            internal readonly MergeTreeResult Conflicts;
            internal readonly string ParentPath;

            internal MergeTreeResultWithPath(
                MergeTreeResult conflicts, string parentPath)
            {
                Conflicts = conflicts;
                ParentPath = parentPath;
            }
        }
    }
}
