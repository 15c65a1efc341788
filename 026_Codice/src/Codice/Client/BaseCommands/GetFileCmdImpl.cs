using System.Collections;

using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Writes revisions' data to files of the caller's choosing, through the download queues. A
    /// symlink revision is written, by default, as a file holding its link target; with
    /// SetSaveSymlinkContentToFile(false) it is made a symlink instead. Failures do not stop the
    /// other downloads: each file's error is left in its DownloadFileInfo.
    /// </summary>
    public class GetFileCmdImpl : CmdImpl
    {
        public GetFileCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        public void SetSaveSymlinkContentToFile(bool bSaveSymlinkContentToFile)
        {
            mbSaveSymlinkContentToFile = bSaveSymlinkContentToFile;
        }

        /// <summary>
        /// The three arrays are matched by index. Returns the DownloadFileInfo of every file once
        /// all were attempted.
        /// </summary>
        public IList DownloadRevisionDatas(
            RepositorySpec[] repSpecs, RevisionInfo[] revInfos, string[] fileNames)
        {
            FileDownloader downloader = new FileDownloader();

            for (int i = 0; i < revInfos.Length; i++)
            {
                DownloadRevisionToFile(
                    downloader,
                    CmConnection.Get().GetItemHandler(repSpecs[i].Server),
                    repSpecs[i],
                    revInfos[i],
                    fileNames[i]);
            }

            downloader.DownloadAll();

            return downloader.GetDownloadedFileInfos();
        }

        /// <summary>
        /// Only queues the file on the downloader; the caller's DownloadAll transfers it.
        /// </summary>
        public void DownloadRevisionToFile(
            FileDownloader downloader,
            IItemHandler itemHandler,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string outputFile)
        {
            DownloadFileInfo fileInfo = new DownloadFileInfo(
                repSpec, revInfo, false, outputFile, BaseServices.FileExists(outputFile));

            fileInfo.bWriteSymlinkContentToFile = mbSaveSymlinkContentToFile;

            downloader.Download(itemHandler, repSpec, fileInfo);
        }

        bool mbSaveSymlinkContentToFile = true;
    }
}
