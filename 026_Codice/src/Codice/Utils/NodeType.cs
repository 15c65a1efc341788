namespace Codice.Utils
{
    /// <summary>
    /// Kind of a node record of the workspace tree file, stored as its first byte. It decides
    /// what follows the record: file info, a child count, a mount id or an xlink.
    /// </summary>
    public static class NodeType
    {
        public const byte DIRECTORY = 0;
        public const byte FILE = 1;
        public const byte FILE_MOUNT_POINT_LINK = 2;
        public const byte DIRECTORY_MOUNT_POINT_LINK = 3;
        public const byte READ_ONLY_XLINK_MOUNT_POINT = 4;
        public const byte WRITABLE_XLINK_MOUNT_POINT = 5;
    }
}
