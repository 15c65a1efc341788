/*
 * Adds the directory conflicts that a merge result reports as solved to a caller-owned list of
 * resolved conflicts. A solved conflict that is already present, by Equals, stays where it is,
 * unless it is a ClientWritableXlinkConflict, in which case it replaces the stored entry. Any
 * other solved conflict is appended. The list is changed in place and nothing is returned.
 */
using System.Collections;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

using Codice.Client.Commands.Merge;

namespace Codice.Client.BaseCommands
{
    public static class SolvedConflicts
    {
        public static void Update(MergeResult result, IList resolvedConflicts)
        {
            // A missing result or conflict set leaves resolvedConflicts untouched.
            if (result == null || result.ResultConflicts == null)
                return;

            IList solvedDirectoryConflicts = result.ResultConflicts.GetSolvedDirectoryConflicts();

            if (solvedDirectoryConflicts.Count == 0)
                return;

            bool mergeConflictAlreadyResolved = false;

            // Example: with solved conflicts X and Y and a list holding an entry equal to X, that
            // entry is replaced only if X is a client xlink conflict, and Y is appended, giving
            // two entries.
            foreach (DirectoryConflict directoryConflict in solvedDirectoryConflicts)
            {
                // Reset for each conflict so that a match found for the previous one does not
                // block this append.
                mergeConflictAlreadyResolved = false;

                for (int i = 0; i < resolvedConflicts.Count; ++i)
                {
                    DirectoryConflict conflict = resolvedConflicts[i] as DirectoryConflict;

                    if (!conflict.Equals(directoryConflict))
                        continue;

                    // Client xlink conflicts have additional information that is needed in later stages.
                    ClientWritableXlinkConflict clientWritableXlinkConflict = directoryConflict
                        as ClientWritableXlinkConflict;
                    if (clientWritableXlinkConflict != null)
                    {
                        resolvedConflicts[i] = clientWritableXlinkConflict;
                    }

                    mergeConflictAlreadyResolved = true;
                    break;
                }

                if (mergeConflictAlreadyResolved)
                    continue;

                resolvedConflicts.Add(directoryConflict);
            }
        }
    }
}
