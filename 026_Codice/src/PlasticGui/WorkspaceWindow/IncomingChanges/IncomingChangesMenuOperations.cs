/*
 * Six flags from 1 to 32, one bit each, so a set of these operations is a single combined value
 * tested with bitwise AND.
 */
using System;

namespace PlasticGui.WorkspaceWindow.IncomingChanges
{
    [Flags]
    public enum IncomingChangesMenuOperations
    {
        None = 0,
        DiffYoursWithIncoming = 1,
        DiffIncomingChanges = 2,
        MergeContributors = 4,
        MergeKeepingSourceChanges = 8,
        MergeKeepingWorkspaceChanges = 16,
        DiffYourChanges = 32
    }
}
