using System.Runtime.InteropServices;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    /// <summary>
    /// The 33-byte expansion rule of a writable xlink.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct RawXlinkExpansionRuleInfo
    {
        public const int SIZE = 33;

        public fixed byte BranchGuid[16];
        public fixed byte TargeBranchGuid[16];
        public bool IsUserDefined;
    }
}
