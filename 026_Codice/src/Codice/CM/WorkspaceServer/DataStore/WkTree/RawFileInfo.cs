using System.Runtime.InteropServices;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    /// <summary>
    /// The 36-byte local info of a file node: -1 ticks means the node has none.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct RawFileInfo
    {
        public const int SIZE = 36;

        public long DateTimeUtcTicks;
        public long Size;
        public fixed byte Hash[20];
    }
}
