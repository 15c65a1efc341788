/*
 * Merge downloader for dynamic workspaces that fetches content only for nodes whose revision has a
 * negative branch id. Every other node just gets its local info recorded from the revision's size
 * and hash, with the current UTC time, and nothing is downloaded. The real downloads, and every
 * other interface call, are forwarded to an inner MergeDownloader. DownloadPending and the failure
 * reports therefore cover only the nodes that were actually queued there.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Merge
{
    internal class DynamicMergeDownloader : IMergeDownloader
    {
        internal DynamicMergeDownloader(
            ReadOnlySetter readOnlySetter,
            UpdateProgress progress)
        {
            mMergeDownloader = new MergeDownloader(readOnlySetter, progress);
        }

        void IMergeDownloader.Download(
            IItemHandler itemHandler,
            WorkspaceTreeNode wkNode,
            bool bFileExists)
        {
            //Pending changes have their data already "on disk", so don't go to the SCM server
            //to try ask the file.
            if (wkNode.RevInfo.BranchId < 0)
            {
                mMergeDownloader.Download(itemHandler, wkNode, bFileExists);
                return;
            }

            //derive the timestamps from WRKSPC. In this way, we simulate a pseudo "download".
            FileLocalInfo localInfo = new FileLocalInfo(
                DateTime.UtcNow,
                wkNode.RevInfo.Size,
                wkNode.RevInfo.Hash);

            // The node is recorded as present with this local info, so nothing is added to the
            // inner downloader's queue for it.
            WorkspaceTreeNode.Raw.SetLocalInfo(wkNode, localInfo);
        }

        void IMergeDownloader.DownloadPending()
        {
            mMergeDownloader.DownloadPending();
        }

        List<MergeDownloadFileInfo> IMergeDownloader.GetFailedDownloadedFileInfo(
            RepositorySpec repSpec)
        {
            return mMergeDownloader.GetFailedDownloadedFileInfo(repSpec);
        }

        void IMergeDownloader.EnableStopOnException()
        {
            mMergeDownloader.EnableStopOnException();
        }

        void IMergeDownloader.DisableStopOnException()
        {
            mMergeDownloader.DisableStopOnException();
        }

        readonly IMergeDownloader mMergeDownloader;
    }
}
