using System;

namespace Codice.CM.WorkspaceServer
{
    /// <summary>
    /// Byte flags of the locks an operation holds on a workspace.
    /// </summary>
    [Flags]
    public enum WorkspaceLockTypes : byte
    {
        None = 0,
        GlobalOperation = 1,
        MainOperation = 2,
        SingleOperation = 4
    }
}
