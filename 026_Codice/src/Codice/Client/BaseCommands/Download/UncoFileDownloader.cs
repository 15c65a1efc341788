/*
 * Queues file downloads for undo-checkout and then applies their results to the workspace.
 * Download wraps each request in an UncoDownloadFileInfo and hands it to the base FileDownloader.
 * DownloadPending must be called afterwards: it runs the queued downloads through DownloadAll,
 * then updates the workspace tree node of each downloaded file. For files flagged as
 * incoming-change conflicts it also removes that stored conflict. The queue built by CreateQueue
 * downloads through UncoDownloadActions, which is given the read-only setter held by this
 * instance.
 */
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;

namespace Codice.Client.BaseCommands.Download
{
    internal class UncoFileDownloader : FileDownloader, IUncoFileDownloader
    {
        internal UncoFileDownloader(
            IWorkspaceTreeHandler wkTree,
            WorkspaceInfo wkInfo,
            ReadOnlySetter readOnlySetter,
            IAfterUndoIncomingChangesFileConflict incomingChangesFileConflict)
        {
            mWkTree = wkTree;
            mWkInfo = wkInfo;
            mReadOnlySetter = readOnlySetter;
            mIncomingChangesFileConflict = incomingChangesFileConflict;
        }

        /// <summary>
        /// Builds the queue the base class downloads through. The repository spec is first resolved
        /// to a RepositoryInfo, because the queue builder takes that rather than the spec, and the
        /// queue's stop-on-exception mode is enabled before it is returned.
        /// </summary>
        protected override DownloadQueue CreateQueue(IItemHandler itemHandler, RepositorySpec repSpec)
        {
            RepositoryInfo repInfo = new SpecResolver().GetRepInfo(repSpec);

            IDownloadActions queueDownloadActions = new UncoDownloadActions(mReadOnlySetter);

            DownloadQueue result = DownloadQueueBuilder.BuildDownloadQueue(
                repInfo, itemHandler, queueDownloadActions, mRequestExternalDataPath);

            result.EnableStopOnException();

            return result;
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
            UncoDownloadFileInfo info = new UncoDownloadFileInfo(
                repSpec,
                revInfo,
                outputfile,
                bFileExists,
                mountId,
                transformedMountId,
                itemFsProtection,
                bIsIncomingChangesFileConflict);

            Download(itemHandler, repSpec, info);
        }

        void IUncoFileDownloader.DownloadPending()
        {
            DownloadAll();

            // Only the infos returned after DownloadAll are applied. For each file the tree node
            // is written first and the conflict is removed afterwards, so a file without its node
            // is never taken off the conflict list.
            foreach (UncoDownloadFileInfo info in GetAndClearDownloadedFileInfos())
            {
                mWkTree.UpdateNode(
                    mWkInfo,
                    WorkspaceNodeBuilder.CreateNode(
                        info.RepSpec,
                        info.RevInfo,
                        info.GetCalculatedLocalFileInfo(),
                        info.outputfile,
                        info.FsProtection,
                        info.TransformedMountId));

                // Files that were not incoming-change conflicts need only the tree update.
                if (!info.IsIncomingChangesFileConflict)
                    continue;

                mIncomingChangesFileConflict.RemoveFileConflict(
                    mWkInfo, info.MountId, info.RevInfo.ItemId);
            }
        }

        readonly ReadOnlySetter mReadOnlySetter;
        readonly IWorkspaceTreeHandler mWkTree;
        readonly WorkspaceInfo mWkInfo;
        readonly IAfterUndoIncomingChangesFileConflict mIncomingChangesFileConflict;
    }
}
