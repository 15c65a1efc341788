/*
 * Implements the download callbacks of an update: announcing downloads, tallying downloaded bytes,
 * fixing file attributes, and recording each finished file in the workspace tree or reporting its
 * error. Progress and notices go through a shared MessageManager, and errors and warnings go to
 * the UpdateReport. StatTimer is charged for download and message-generation time.
 * UpdateDownloadFileInfo ties each downloaded file to its UpdateNode, which the callbacks need for
 * the tree node and mount.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands.Download;
using Codice.Client.BaseCommands.Update;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Update
{
    internal class UpdateDownloadActions : IDownloadActions
    {
        internal UpdateDownloadActions(
            bool bSilent,
            bool bMachineReadable,
            WorkspaceInfo wkInfo,
            Codice.Client.Commands.IWorkspaceTreeHandler wkTreeHandler,
            MessageManager messageManager,
            UpdateReport report,
            ReadOnlySetter readOnlySetter)
        {
            mReport = report;
            mbSilent = bSilent;
            mbMachineReadable = bMachineReadable;
            mWkInfo = wkInfo;
            mWkTreeHandler = wkTreeHandler;
            mMessageManager = messageManager;
            mReadOnlySetter = readOnlySetter;
        }

        public void AdjustFileAttributes(
            DownloadFileInfo info)
        {
            // Files that were not written are skipped, so no timestamp is recorded for them.
            if (!info.bWritten)
                return;

            try
            {
                // Applies the revision attributes and the tree node's file protection, keeping the
                // file writable when the ReadOnlySetter says so. The returned time becomes the
                // local timestamp. The cast requires the info to be an UpdateDownloadFileInfo.
                DateTime modificationTime = BaseServices.AdjustFile(
                    info.outputfile,
                    info.RevInfo,
                    true,
                    ((UpdateDownloadFileInfo)info).Node.TreeNode.ItemFSProtection,
                    mReadOnlySetter.KeepWritable(info.outputfile, info.RevInfo));

                info.SetLocalFileTimestamp(modificationTime);
            }
            catch (CmException e)
            {
                // A CmException is only logged as a warning on the report; other exceptions
                // propagate.
                mReport.AddErrorLine(
                  BuildUpdateReport.Warning(
                    e.Message, info.outputfile, true));
            }
        }

        public void AfterFilesDownloaded(
            Codice.CM.Common.RepositoryInfo repInfo,
            IList<DownloadFileInfo> files)
        {
            // The whole loop, including tree updates and notifications, is charged to the download
            // timer.
            int iTime = StatTimer.GetTime();
            // The foreach casts each element, so a DownloadFileInfo of another subtype would throw
            // InvalidCastException.
            foreach (UpdateDownloadFileInfo file in files)
            {
                mMessageManager.AddDownloadedFile();

                if (!file.IsCorrect)
                {
                    NotifyErrorUpdatedItem(file);
                }
                else
                {

                    // Records the node in the workspace tree with the local file info calculated
                    // for this download and its output path.
                    mWkTreeHandler.UpdateNode(
                        mWkInfo,
                        UpdateWorkspaceTree.BuildNode(file.Node.Mount.RepSpec,
                            file.Node.TreeNode,
                            file.GetCalculatedLocalFileInfo(),
                            file.outputfile));

                    NotifyUpdatedItem(repInfo.GetRepSpec(), file);
                }
            }
            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerDownload, iTime);
        }

        public void BeforeBigFileSegmentDownloaded(
            RepositorySpec repSpec, DownloadFileInfo fileInfo)
        {
            mMessageManager.NotifyDownloadingBigFile(
                repSpec, fileInfo.outputfile, fileInfo.RevInfo.Size);
        }

        public void UpdateDownloadedProgress(int size)
        {
            mMessageManager.AddDownloadedSize(size);
        }

        public void BeforeFilesDownloaded(
            Codice.CM.Common.RepositoryInfo repInfo,
            DownloadFileInfo[] files)
        {
            // A single file is announced as a big file with its revision size. Any other count,
            // including an empty array with count 0, is announced as a block with its total size.
            if (files.Length == 1)
            {
                mMessageManager.NotifyDownloadingBigFile(
                    repInfo.GetRepSpec(), files[0].outputfile, files[0].RevInfo.Size);
                return;
            }

            mMessageManager.NotifyDownloadingBlock(
                repInfo.GetRepSpec(),
                files.Length,
                GetDownloadSize.FromFiles(files));
        }

        public bool IsCanceled()
        {
            return false;
        }

        void NotifyUpdatedItem(RepositorySpec repSpec, UpdateDownloadFileInfo file)
        {
            int iTime = StatTimer.GetTime();

            // The timer start is taken before this check, so unwritten files return without
            // charging the message timer.
            if (!file.bWritten)
                return;

            // C marks a file that did not exist before the download, and U marks one that already
            // existed.
            string sCode = (file.bFileExist) ? "U" : "C";

            mMessageManager.NotifyUpdatedItem(
                sCode, repSpec, file.outputfile, file.RevInfo, false);

            mMessageManager.ReportUpdatedItem(
                sCode, file.Node.Path, mReport);

            StatTimer.UpdateTimer(
                StatTimer.KnownTimers.timerGenMessages, iTime);
        }

        void NotifyErrorUpdatedItem(UpdateDownloadFileInfo file)
        {
            int iTime = StatTimer.GetTime();

            mMessageManager.NotifyErrorUpdatedItem(
                file.outputfile, file.error);

            mReport.AddErrorLine(
                BuildUpdateReport.Error(
                    file.error, file.outputfile, true));

            StatTimer.UpdateTimer(
                StatTimer.KnownTimers.timerGenMessages, iTime);
        }

        public void AddMissingFilesToDownload(int missingFilesToDownloadCount)
        {
            // A zero count is ignored, so the message manager only hears of actual missing files.
            if (missingFilesToDownloadCount == 0)
                return;

            mMessageManager.AddMissingFilesToDownload(missingFilesToDownloadCount);
        }

        UpdateReport mReport;
        bool mbSilent;
        bool mbMachineReadable;
        WorkspaceInfo mWkInfo;
        Codice.Client.Commands.IWorkspaceTreeHandler mWkTreeHandler;
        MessageManager mMessageManager;
        ReadOnlySetter mReadOnlySetter;
    }

    internal class UpdateDownloadFileInfo : DownloadFileInfo
    {
        internal UpdateDownloadFileInfo(
            UpdateNode node, bool bFileExist):
            base(node.Mount.RepSpec, node.TreeNode.RevInfo, true, node.Path, bFileExist)
        {
            Node = node;
        }

        /// <summary>
        /// Gives callbacks the mount's repository spec, the tree node and the path of the item
        /// being downloaded.
        /// </summary>
        internal UpdateNode Node;
    }
}
