/*
 * Download actions for undo. Only AdjustFileAttributes does work: it sets each written file's
 * protection and timestamp and stores that timestamp as the file's local info. The other callbacks
 * do nothing, and IsCanceled is always false, so an undo download cannot be stopped through these
 * actions.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Download
{
    /// <summary>
    /// Sets the protection and timestamp of the files an undo restores; the workspace tree is
    /// updated by UncoFileDownloader once all are downloaded.
    /// </summary>
    internal class UncoDownloadActions : IDownloadActions
    {
        internal UncoDownloadActions(ReadOnlySetter readOnlySetter)
        {
            mReadOnlySetter = readOnlySetter;
        }

        public void AdjustFileAttributes(DownloadFileInfo info)
        {
            // Files that were not written keep their attributes.
            if (!info.bWritten)
                return;

            // Every file must be an UncoDownloadFileInfo; any other type fails the cast.
            DateTime timestamp = BaseServices.AdjustFile(
                info.outputfile, info.RevInfo, true,
                ((UncoDownloadFileInfo)info).FsProtection,
                mReadOnlySetter.KeepWritable(info.outputfile, info.RevInfo));

            info.SetLocalFileTimestamp(timestamp);
        }

        public void BeforeFilesDownloaded(RepositoryInfo repInfo, DownloadFileInfo[] files)
        {
        }

        public void AfterFilesDownloaded(RepositoryInfo repInfo, IList<DownloadFileInfo> files)
        {
        }

        public void BeforeBigFileSegmentDownloaded(RepositorySpec repSpec, DownloadFileInfo fileInfo)
        {
        }

        public void UpdateDownloadedProgress(int size)
        {
        }

        public void AddMissingFilesToDownload(int missingFilesToDownloadCount)
        {
        }

        public bool IsCanceled()
        {
            return false;
        }

        readonly ReadOnlySetter mReadOnlySetter;
    }
}
