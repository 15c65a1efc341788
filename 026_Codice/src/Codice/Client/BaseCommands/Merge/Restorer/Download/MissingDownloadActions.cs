/*
 * Download callbacks for restoring missing workspace files. After each file is written, its
 * attributes and timestamp are adjusted using the protection carried by MissingDownloadFileInfo.
 * After a batch, a workspace tree node is written for every file in it. The remaining hooks do
 * nothing, and the download is never reported as canceled.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge.Restorer.Download
{
    internal class MissingDownloadActions : IDownloadActions
    {
        WorkspaceInfo mWkInfo;
        ReadOnlySetter mReadOnlySetter;
        IWorkspaceTreeHandler mTreeHandler;

        public MissingDownloadActions(
            WorkspaceInfo wkInfo,
            ReadOnlySetter readOnlySetter,
            IWorkspaceTreeHandler treeHander)
        {
            mWkInfo = wkInfo;
            mReadOnlySetter = readOnlySetter;
            mTreeHandler = treeHander;
        }

        /// <summary>
        /// Only MissingDownloadFileInfo is accepted, because of the cast below, and files that were
        /// not written are left untouched.
        /// </summary>
        public void AdjustFileAttributes(DownloadFileInfo info)
        {
            if (!info.bWritten)
                return;

            // KeepWritable decides per file and revision whether the file is left writable despite
            // its protection.
            DateTime timestamp = BaseServices.AdjustFile(
                info.outputfile, info.RevInfo, true,
                ((MissingDownloadFileInfo)info).FSProtection,
                mReadOnlySetter.KeepWritable(info.outputfile, info.RevInfo));

            // Stores the timestamp returned by AdjustFile on the info.
            info.SetLocalFileTimestamp(timestamp);
        }

        public void BeforeBigFileSegmentDownloaded(RepositorySpec repSpec, DownloadFileInfo fileInfo)
        {
        }

        public void UpdateDownloadedProgress(int size)
        {
        }

        public void BeforeFilesDownloaded(RepositoryInfo repInfo, DownloadFileInfo[] files)
        {
        }

        /// <summary>
        /// Each element must be a MissingDownloadFileInfo or the foreach cast throws. Nodes are
        /// updated for every entry, whether or not it was written. A null list is ignored.
        /// </summary>
        public void AfterFilesDownloaded(
            RepositoryInfo repInfo, IList<DownloadFileInfo> data)
        {
            if (data == null)
                return;

            foreach (MissingDownloadFileInfo fInfo in data)
            {
                mTreeHandler.UpdateNode(mWkInfo,
                    WorkspaceNodeBuilder.CreateStandardNode(
                        fInfo.RepSpec, fInfo.RevInfo,
                        fInfo.GetCalculatedLocalFileInfo(),
                        fInfo.outputfile,
                        fInfo.FSProtection));
            }
        }

        /// <summary>
        /// Always false, so this action set never stops a download by itself.
        /// </summary>
        public bool IsCanceled()
        {
            return false;
        }

        public void AddMissingFilesToDownload(int missingFilesToDownloadCount)
        {
        }
    }
}
