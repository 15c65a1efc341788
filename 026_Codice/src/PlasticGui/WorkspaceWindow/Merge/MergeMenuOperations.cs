/*
 * Six merge flags from 1 to 32, one bit each, so several combine into one value; None is zero.
 */
using System;

namespace PlasticGui.WorkspaceWindow.Merge
{
    [Flags]
    public enum MergeMenuOperations
    {
        None = 0,
        DiffSourceWithDestination = 1,
        MergeContributors = 2,
        MergeKeepingSourceChanges = 4,
        MergeKeepingWorkspaceChanges = 8,
        DiffSourceWithBase = 16,
        DiffSourceWithAncestor = 32
    }
}
