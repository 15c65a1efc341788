/*
 * Chooses how an update fetches file contents. For a dynamic workspace, Download only queues each
 * file, and DownloadPending records every queued file in the workspace tree with the current UTC
 * time and the revision size and hash, without calling any downloader. Otherwise the
 * FileDownloader base queues the files, and its queues report back through UpdateDownloadActions.
 * Both take the workspace, tree handler, message manager and report from the shared
 * UpdateCommonData, and Download is followed by DownloadPending to finish the batch.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Download;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer;
using Codice.Client.Commands;
using Codice.Client.BaseCommands.Update;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Update
{
    internal static class BuildUpdateFileDownloader
    {
        internal static IUpdateFileDownloader ForWorkspace(
            WorkspaceInfo wkInfo,
            UpdateCommonData updateData)
        {
            if (IsDynamicWorkspace.Check(wkInfo))
                return new DynamicUpdateFileDownloader(updateData);

            return new UpdateFileDownloader(updateData);
        }
    }

    internal class UpdateFileDownloader :
        FileDownloader,
        IUpdateFileDownloader
    {
        internal UpdateFileDownloader(UpdateCommonData updateData)
        {
            mUpdateData = updateData;
        }

        protected override DownloadQueue CreateQueue(
            IItemHandler itemHandler, RepositorySpec repSpec)
        {
            // Each queue gets a fresh actions object, with the silent and machine-readable bits
            // taken from the update flags.
            UpdateDownloadActions actions = new UpdateDownloadActions(
                (mUpdateData.Flags & UpdateFlags.Silent) == UpdateFlags.Silent,
                (mUpdateData.Flags & UpdateFlags.MachineReadable) == UpdateFlags.MachineReadable,
                mUpdateData.WkInfo,
                mUpdateData.TreeHandler,
                mUpdateData.MessageManager,
                mUpdateData.Report,
                mUpdateData.ReadOnlySetter);

            return DownloadQueueBuilder.BuildDownloadQueue(
                       repSpec,
                       itemHandler,
                       actions,
                       mRequestExternalDataPath);
        }

        void IUpdateFileDownloader.Download(IItemHandler itemHandler, UpdateNode node, bool bFileExists)
        {
            UpdateDownloadFileInfo udfi = new UpdateDownloadFileInfo(node, bFileExists);

            // The size is added to the expected total before the file is queued, so progress
            // totals include it ahead of its download.
            mUpdateData.MessageManager.AddSizeToDownload(udfi.RevInfo.Size);

            Download(itemHandler, node.Mount.RepSpec, udfi);
        }

        void IUpdateFileDownloader.DownloadPending()
        {
            // Flushes whatever the base downloader still holds queued.
            DownloadAll();
        }

        readonly UpdateCommonData mUpdateData;
    }

    internal class DynamicUpdateFileDownloader : IUpdateFileDownloader
    {
        internal DynamicUpdateFileDownloader(UpdateCommonData updateData)
        {
            mUpdateData = updateData;
        }
        
        void IUpdateFileDownloader.Download(IItemHandler itemHandler, UpdateNode node, bool bFileExists)
        {
            UpdateDownloadFileInfo udfi = new UpdateDownloadFileInfo(
                node, bFileExists);

            mFileInfos.Add(udfi);
        }

        void IUpdateFileDownloader.DownloadPending()
        {
            foreach (UpdateDownloadFileInfo fileInfo in mFileInfos)
            {
                // No file is written here, so the local info uses the current UTC time and the
                // revision's own size and hash.
                FileLocalInfo fileLocalInfo = new FileLocalInfo(
                    System.DateTime.UtcNow, fileInfo.RevInfo.Size, fileInfo.RevInfo.Hash);

                mUpdateData.TreeHandler.UpdateNode(
                    mUpdateData.WkInfo,
                    UpdateWorkspaceTree.BuildNode(
                        fileInfo.Node.Mount.RepSpec, fileInfo.Node.TreeNode, fileLocalInfo, fileInfo.outputfile));
            }

            // Clearing lets the same instance take another batch without recording the same nodes
            // twice.
            mFileInfos.Clear();
        }

        readonly UpdateCommonData mUpdateData;
        List<UpdateDownloadFileInfo> mFileInfos = new List<UpdateDownloadFileInfo>();
    }
}
