using System;

namespace Codice.CM.WorkspaceServer.DataStore.Trees
{
    /// <summary>
    /// Flags of the optional fields written after a serialized tree node, stored as one byte.
    /// </summary>
    [Flags]
    internal enum NodeSerializationStatus : byte
    {
        None = 0,
        HasProtection = 1,
        HasChildren = 2,
        Xlinked = 4
    }
}
