/*
 * Six ignore, cloak and hidden-changes flags, 1 to 32, one bit each, combinable with bitwise OR.
 */
using System;

namespace PlasticGui.WorkspaceWindow.Items
{
    [Flags]
    public enum FilterMenuOperations
    {
        None = 0,
        IgnoreFile = 1,
        IgnoreDirectory = 2,
        CloakFile = 4,
        ShowHiddenChangesFile = 8,
        CloakDirectory = 16,
        ShowHiddenChangesDirectory = 32
    }
}
