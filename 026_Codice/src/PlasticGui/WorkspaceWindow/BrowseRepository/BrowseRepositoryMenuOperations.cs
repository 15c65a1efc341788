/*
 * Byte bit flags for browse repository menu actions; None is 0 and all five together give 31.
 */
using System;

namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    [Flags]
    public enum BrowseRepositoryMenuOperations : byte
    {
        None = 0,
        SaveAs = 1,
        DiffWithPrevious = 2,
        ShowHistory = 4,
        DoubleClick = 8,
        Decorate = 16
    }
}
