/*
 * Four open flags, 1 to 8, one bit each, combinable; None is zero.
 */
using System;

namespace PlasticGui.WorkspaceWindow.Open
{
    [Flags]
    public enum OpenMenuOperations
    {
        None = 0,
        OpenInExplorer = 1,
        Open = 2,
        OpenWith = 4,
        OpenWithCustom = 8
    }
}
