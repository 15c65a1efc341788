using System;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    [Flags]
    public enum PendingChangesMenuOperations
    {
        None = 0,
        CheckinChanges = 1,
        IncludeChanges = 2,
        ExcludeChanges = 4,
        Diff = 8,
        Hijack = 16,
        Undo = 32,
        Checkin = 64
    }
}
