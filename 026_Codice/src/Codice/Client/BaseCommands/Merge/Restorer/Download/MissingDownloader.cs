/*
 * Downloads a single missing file into the workspace. It builds a queue wired to
 * MissingDownloadActions, so written files get their attributes adjusted and their tree nodes
 * updated, and the queue stops on the first exception.
 */
using Codice.Client.BaseCommands.Download;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Merge.Restorer.Download
{
    internal class MissingDownloader : FileDownloader
    {
        WorkspaceInfo mWkInfo;
        ReadOnlySetter mReadOnlySetter;
        IWorkspaceTreeHandler mTreeHandler;

        internal MissingDownloader(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler treeHandler)
        {
            mWkInfo = wkInfo;
            mTreeHandler = treeHandler;
            // The read-only setter is built once per workspace and shared by every queue this
            // downloader creates.
            mReadOnlySetter = ReadOnlySetter.CreateForWorkspace(wkInfo);
        }

        protected override DownloadQueue CreateQueue(
            IItemHandler itemHandler, RepositorySpec repSpec)
        {
            DownloadQueue queue = DownloadQueueBuilder.BuildDownloadQueue(repSpec, itemHandler,
                new MissingDownloadActions(mWkInfo, mReadOnlySetter, mTreeHandler),
                mRequestExternalDataPath);

            // A failed file stops the queue instead of letting it continue with the rest.
            queue.EnableStopOnException();
            return queue;
        }

        /// <summary>
        /// Wraps the arguments in a MissingDownloadFileInfo so that the actions above can read the
        /// protection back by casting.
        /// </summary>
        internal void Download(
            IItemHandler itemHandler,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string outputFile,
            int itemFSProtection)
        {
            MissingDownloadFileInfo info = new MissingDownloadFileInfo(
                repSpec, revInfo, outputFile, itemFSProtection);

            Download(itemHandler, repSpec, info);
        }
    }
}
