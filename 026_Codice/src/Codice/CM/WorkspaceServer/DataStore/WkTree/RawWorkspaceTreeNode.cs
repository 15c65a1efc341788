using System.Runtime.InteropServices;

namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    /// <summary>
    /// The fixed 70-byte record of a node in the workspace tree file. Name, repository and owner
    /// are indexes into the tables written after the nodes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct RawWorkspaceTreeNode
    {
        public const int SIZE = 70;

        public byte Type;
        public int NameIndex;
        public int FsProtection;
        public ushort RepositoryIndex;
        public int RevisionId;
        public int RevisionParentId;
        public int RevisionItemId;
        public byte RevisionType;
        public long RevisionSize;
        public long RevisionDateTimeUtcTicks;
        public int RevisionChangesetId;
        public int RevisionBranchId;
        public ushort RevisionSeidDataIndex;
        public fixed byte RevisionHash[20];
    }
}
