/*
 * Bit flags stored in a byte naming the incoming changes menu actions; each member is a distinct
 * power of two, so MergeContributors | DiffIncomingChanges is 17 and all five together are 31.
 */
using System;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    [Flags]
    public enum IncomingChangesMenuOperations : byte
    {
        None = 0,

        MergeContributors = 1,
        MergeKeepingSourceChanges = 2,
        MergeKeepingWorkspaceChanges = 4,

        DiffYoursWithIncoming = 8,

        DiffIncomingChanges = 16,
    }
}
