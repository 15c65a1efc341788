/*
 * Base, destination and source as flags, so one value can hold several roles.
 */
using System;

namespace PlasticGui.WorkspaceWindow.Merge
{
    [Flags]
    public enum ContributorRole
    {
        None = 0,
        Base = 1,
        Destination = 2,
        Source = 4
    }
}
