using System.Runtime.InteropServices;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    /// <summary>
    /// The 40-byte xlink of an xlink node; its root path is an index into the xlink root table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct RawXlinkInfo
    {
        public const int SIZE = 40;

        public ushort RootIndex;
        public fixed byte Guid[16];
        public fixed byte ChangesetGuid[16];
        public int ChangesetId;
        public bool RelativeRepository;
        public bool RelativeServer;
    }
}
