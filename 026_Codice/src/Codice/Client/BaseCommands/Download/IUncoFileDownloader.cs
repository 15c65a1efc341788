/*
 * Contract for restoring files on undo. Download is called per file with its revision, mounts,
 * protection and target path; DownloadPending finishes whatever the implementation deferred, and
 * the dynamic one defers nothing.
 */
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;

namespace Codice.Client.BaseCommands.Download
{
    public interface IUncoFileDownloader
    {
        void Download(IItemHandler itemHandler, RepositorySpec repSpec, RevisionInfo revInfo, MountPointId mountId, MountPointId transformedMountId, int itemFsProtection, string outputfile, bool bFileExists, bool bIsIncomingChangesFileConflict);
        void DownloadPending();
    }
}
