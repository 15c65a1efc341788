/*
 * Callbacks raised while files are downloaded: before and after batches and big-file segments,
 * progress in written bytes, missing files left to fetch, attribute adjustment and a cancel check.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Download
{
    public interface IDownloadActions
    {
        void AdjustFileAttributes(DownloadFileInfo info);
        void BeforeFilesDownloaded(RepositoryInfo repInfo, DownloadFileInfo[] files);
        void AfterFilesDownloaded(RepositoryInfo repInfo, IList<DownloadFileInfo> files);
        void BeforeBigFileSegmentDownloaded(RepositorySpec repSpec, DownloadFileInfo fileInfo);
        void UpdateDownloadedProgress(int size);
        void AddMissingFilesToDownload(int missingFilesToDownloadCount);
        bool IsCanceled();
    }
}
