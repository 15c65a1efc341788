/*
 * Immutable record of one file queued for upload: its path, size, the revision id its data belongs
 * to, its revision type, and whether its content must be hashed.
 */
namespace Codice.Client.BaseCommands.Upload
{
    internal class UploadFileInfo
    {
        internal readonly string Path;
        internal readonly long FileSize;
        internal readonly long NewRevId;
        internal readonly CM.Common.EnumRevisionType RevType;
        internal readonly bool bCalculateHash;

        public UploadFileInfo(string path, long fileSize, long newRevId, CM.Common.EnumRevisionType revType, bool bCalculateHash)
        {
            Path = path;
            FileSize = fileSize;
            NewRevId = newRevId;
            RevType = revType;
            this.bCalculateHash = bCalculateHash;
        }
    }
}
