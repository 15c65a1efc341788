/*
 * Bit flags, each a distinct power of two, so any set combines into one value; None is zero.
 */
using System;

namespace PlasticGui.WorkspaceWindow.Diff
{
    [Flags]
    public enum DiffTreeViewMenuOperations
    {
        None = 0,
        Save = 1,
        Diff = 2,
        History = 4,
        Revert = 8,
        Undelete = 16,
        UndeleteTo = 32
    }
}
