/*
 * Counts resolved directory conflicts: the plain directory conflicts and readonly xlink conflicts,
 * plus the resolved ones inside every writable xlink conflict's nested merge. Returns 0 for a null
 * result or null conflict data.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Commands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    public static class SolvedDirectoryConflictCount
    {
        public static int Get(MergeResult merges)
        {
            if (merges == null)
                return 0;

            if (merges.ResultConflicts == null)
                return 0;

            int result =
                GetResolvedConflictCount(
                    merges.ResultConflicts.GetAllDirectoryConflictsWithoutXlinkConflicts()) +
                GetResolvedConflictCount(
                    merges.ResultConflicts.ReadonlyXlinkConflicts);

            // Unlike the pending count, this recurses into every writable xlink conflict whether
            // resolved or not, and never counts the xlink conflict itself.
            foreach (ClientWritableXlinkConflict xlinkConflict in merges.ResultConflicts.WritableXlinkConflicts)
            {
                result += Get(xlinkConflict.XlinkMergeResult);
            }

            return result;
        }

        /// <summary>
        /// Counts the entries of a directory conflict list that report themselves resolved.
        /// </summary>
        static int GetResolvedConflictCount(IList conflicts)
        {
            int result = 0;

            foreach (DirectoryConflict conflict in conflicts)
            {
                if (!conflict.IsResolved())
                    continue;

                result++;
            }

            return result;
        }
   }
}
