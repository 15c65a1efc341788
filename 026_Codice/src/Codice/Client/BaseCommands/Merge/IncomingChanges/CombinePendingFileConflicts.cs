/*
 * Merges file conflicts still pending from an earlier pass into a new conflict array, matching
 * them by destination item id. A new conflict that matches is replaced by one that keeps the new
 * source and destination but takes its base from the pending conflict. Pending conflicts with no
 * match are appended at the end. Example: pending [A, B] and new [A2, C] give [A2 with A's base,
 * C, B].
 */
using System.Collections.Generic;

using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands.Merge.IncomingChanges
{
    internal class CombinePendingFileConflicts
    {
        internal static void CombineFileConflict(
            List<FileConflict> pendingConflicts,
            MergeConflictArray newConflicts)
        {
            Dictionary<object, FileConflict> dstIds =
                new Dictionary<object, FileConflict>();

            // Dictionary.Add throws ArgumentException if two pending conflicts share a destination
            // id.
            foreach (FileConflict fileConflict in pendingConflicts)
                dstIds.Add(fileConflict.GetDstItemId(), fileConflict);

            for (int i = 0; i < newConflicts.Count; i++)
            {
                FileConflict newConflict = (FileConflict)newConflicts[i];

                FileConflict pendingConflict;
                if (!dstIds.TryGetValue(
                    newConflict.GetDstItemId(), out pendingConflict))
                    continue;

                FileConflict fileConflict = new FileConflict(
                    new DiffChanged(
                        newConflict.Src.RevInfo,
                        newConflict.Src.ItemFSProtection,
                        newConflict.Src.Path,
                        newConflict.Src.ParentItemId,
                        newConflict.Src.Status,
                        pendingConflict.Base,
                        newConflict.Src.ItemFSProtection),
                    newConflict.Dst);

                newConflicts[i] = fileConflict;
                // Removing the match leaves only unmatched pending conflicts for the final append.
                dstIds.Remove(pendingConflict.GetDstItemId());
            }

            foreach (FileConflict fileConflict in dstIds.Values)
                newConflicts.Add(fileConflict);
        }
    }
}
