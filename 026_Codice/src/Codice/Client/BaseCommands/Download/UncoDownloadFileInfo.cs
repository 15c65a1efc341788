using Codice.Client.Commands.Mount;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Download
{
    /// <summary>
    /// A file restored by an undo: where its node goes in the workspace tree (mount, transformed
    /// mount, protection) and whether it clears an incoming changes file conflict.
    /// </summary>
    internal class UncoDownloadFileInfo : DownloadFileInfo
    {
        internal UncoDownloadFileInfo(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string outputfile,
            bool bFileExists,
            MountPointId mountId,
            MountPointId transformedMountId,
            int itemFsProtection,
            bool bIsIncomingChangesFileConflict)
            : base(repSpec, revInfo, true, outputfile, bFileExists)
        {
            MountId = mountId;
            TransformedMountId = transformedMountId;
            FsProtection = itemFsProtection;
            IsIncomingChangesFileConflict = bIsIncomingChangesFileConflict;
        }

        internal readonly MountPointId MountId;
        internal readonly MountPointId TransformedMountId;
        internal readonly int FsProtection;
        internal readonly bool IsIncomingChangesFileConflict;
    }
}
