/*
 * A merge result has no conflicts when its conflict data is null or reports itself empty. The
 * merge result itself must not be null.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge
{
    static class MergeConflictsAre
    {
        internal static bool Empty(MergeResult merges)
        {
            return merges.ResultConflicts == null ||
                   merges.ResultConflicts.IsEmpty();
        }
    }
}
