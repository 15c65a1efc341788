/*
 * Five history flags, 1 to 16, each one bit, so several combine with bitwise OR; None is zero.
 */
using System;

namespace PlasticGui.WorkspaceWindow.History
{
    [Flags]
    public enum HistoryMenuOperations
    {
        None = 0,
        OpenRevision = 1,
        OpenRevisionInNewWindow = 2,
        DiffWithOtherRevision = 4,
        SaveRevisionAs = 8,
        RevertToRevision = 16
    }
}
