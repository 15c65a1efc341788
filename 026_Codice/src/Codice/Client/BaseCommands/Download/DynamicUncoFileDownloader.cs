using System;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common.WkTree;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Download
{
    /// <summary>
    /// The undo downloader of a dynamic workspace, whose file system serves the data of the
    /// revisions itself: nothing is written, the workspace tree just points at the restored
    /// revisions, with the revision's size and hash as local info.
    /// </summary>
    internal class DynamicUncoFileDownloader : IUncoFileDownloader
    {
        internal DynamicUncoFileDownloader(
            IWorkspaceTreeHandler wkTree,
            WorkspaceInfo wkInfo,
            IAfterUndoIncomingChangesFileConflict incomingChangesFileConflict)
        {
            mWkTree = wkTree;
            mWkInfo = wkInfo;
            mIncomingChangesFileConflict = incomingChangesFileConflict;
        }

        void IUncoFileDownloader.Download(
            IItemHandler itemHandler,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            MountPointId mountId,
            MountPointId transformedMountId,
            int itemFsProtection,
            string outputfile,
            bool bFileExists,
            bool bIsIncomingChangesFileConflict)
        {
            mWkTree.UpdateNode(
                mWkInfo,
                WorkspaceNodeBuilder.CreateNode(
                    repSpec,
                    revInfo,
                    new FileLocalInfo(DateTime.UtcNow, revInfo.Size, revInfo.Hash),
                    outputfile,
                    itemFsProtection,
                    transformedMountId));

            if (bIsIncomingChangesFileConflict)
                mIncomingChangesFileConflict.RemoveFileConflict(mWkInfo, mountId, revInfo.ItemId);
        }

        void IUncoFileDownloader.DownloadPending()
        {
        }

        readonly IWorkspaceTreeHandler mWkTree;
        readonly WorkspaceInfo mWkInfo;
        readonly IAfterUndoIncomingChangesFileConflict mIncomingChangesFileConflict;
    }
}
