/*
 * Seven flags from 1 to 64, one bit each, so any set of them, AllAreUserDefined included, is one
 * combined value.
 */
using System;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    [Flags]
    public enum ChangelistMenuOperations
    {
        None = 0,
        RenameChangelist = 1,
        DeleteChangelist = 2,
        UpdateChangelist = 4,
        EditChangelist = 8,
        ExportChangelist = 16,
        AllAreUserDefined = 32,
        MoveToChangelist = 64
    }
}
