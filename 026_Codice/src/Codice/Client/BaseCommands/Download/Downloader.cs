/*
 * Does the network and disk work of one queue item and reports it through the optional
 * IDownloadActions. DownloadSmallFiles fetches a batch in one packet and writes it.
 * DownloadSegment fetches one segment of a big file and writes it through the writer that all the
 * file's segments share. The remaining methods let DownloadQueue report finished big files and
 * missing files, and ask whether to stop. With no actions, every callback is skipped and
 * IsCanceled is false.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands.Download
{
    /// <summary>
    /// Downloads the work a DownloadQueue hands on: a batch of small files in one request, or one
    /// segment of a big file, writing the data to disk and telling the download actions.
    /// </summary>
    public class Downloader
    {
        public Downloader(
            RepositoryInfo repInfo,
            StandardDataPacketDownloader packetDownloader,
            IDownloadActions actions,
            EolConversionFilter eolConversionFilter,
            ExternalData.RequestExternalDataPath requestExternalDataPath,
            bool bWriteSymlinks)
        {
            mRepInfo = repInfo;
            mPacketDownloader = packetDownloader;
            mActions = actions;
            mEolConversionFilter = eolConversionFilter;
            mRequestExternalDataPath = requestExternalDataPath;
            mbWriteSymlinks = bWriteSymlinks;
        }

        /// <summary>
        /// Returns the files of the batch whose data did not arrive.
        /// </summary>
        public virtual List<DownloadFileInfo> DownloadSmallFiles(
            DownloadFileInfo[] files, DownloadedFiles downloaded, bool bStopOnException)
        {
            // When the queue runs in parallel, several worker threads call this at once, so the
            // actions receive concurrent calls.
            if (mActions != null)
                mActions.BeforeFilesDownloaded(mRepInfo, files);

            DataPacket packet = Download.DownloadSmallFiles.Download(
                mRepInfo, files, mPacketDownloader);

            // No packet means nothing arrived: every file of the batch comes back as missing, and
            // no progress or after callback is raised.
            if (packet == null)
                return new List<DownloadFileInfo>(files);

            DownloadDiskWriter.UncompressAndWriteSmallFilesResult result =
                DownloadDiskWriter.UncompressAndWriteSmallFiles(
                    files, packet, mEolConversionFilter,
                    StatTimer.KnownTimers.timerUncompressSmall,
                    StatTimer.KnownTimers.timerWriteSmall,
                    mbWriteSymlinks, mActions, mRequestExternalDataPath, bStopOnException);

            // Only the written files are added here; the missing ones go back to the queue for the
            // missing-source lookup.
            downloaded.AddDownloadRange(result.DownloadedFiles);

            if (mActions != null)
            {
                // Progress is counted in bytes written to disk.
                mActions.UpdateDownloadedProgress(result.WrittenBytes);
                mActions.AfterFilesDownloaded(mRepInfo, result.DownloadedFiles);
            }

            return result.MissingFiles;
        }

        /// <summary>
        /// Returns true when the data of the segment did not arrive.
        /// </summary>
        public virtual bool DownloadSegment(DownloadSegmentInfo segment, bool bStopOnException)
        {
            if (mActions != null)
                mActions.BeforeBigFileSegmentDownloaded(mRepInfo.GetRepSpec(), segment.File);

            DataPacket packet = RevisionDataHandler.GetRevisionData(
                mRepInfo, segment.File.RevIdToDownload, segment.Segment, mPacketDownloader);

            DownloadDiskWriter.UncompressAndWriteSegmentResult result =
                DownloadDiskWriter.UncompressAndWriteSegment(
                    segment.File, segment.Writer, packet,
                    StatTimer.KnownTimers.timerUncompressBig,
                    StatTimer.KnownTimers.timerWriteBig,
                    mbWriteSymlinks, mActions, mRequestExternalDataPath, bStopOnException);

            // A missing segment raises no progress; DownloadQueue counts it and hands the whole
            // file on as missing.
            if (result.IsMissing)
                return true;

            if (mActions != null)
                mActions.UpdateDownloadedProgress(result.WrittenBytes);

            return false;
        }

        /// <summary>
        /// A big file gets its after callback once, from Flush, after all its segments arrived,
        /// rather than once per segment.
        /// </summary>
        internal void NotifyBigFileDownloaded(DownloadFileInfo file)
        {
            if (mActions != null)
                mActions.AfterFilesDownloaded(mRepInfo, new DownloadFileInfo[] { file });
        }

        internal void NotifyMissingFilesToDownload(int count)
        {
            if (mActions != null)
                mActions.AddMissingFilesToDownload(count);
        }

        internal bool IsCanceled()
        {
            return mActions != null && mActions.IsCanceled();
        }

        readonly RepositoryInfo mRepInfo;
        readonly StandardDataPacketDownloader mPacketDownloader;
        readonly IDownloadActions mActions;
        readonly EolConversionFilter mEolConversionFilter;
        readonly ExternalData.RequestExternalDataPath mRequestExternalDataPath;
        readonly bool mbWriteSymlinks;
    }
}
