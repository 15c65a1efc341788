/*
 * Download only appends a handler and file info to mPending; DownloadAll then copies the queued
 * revisions in order and empties the queue. Each revision is read from its item handler one
 * segment after another until a packet says it is the last. Each segment goes to its own file and
 * adds one DownloadedSegment record. Records and byte total build up across DownloadAll calls, and
 * GetDownloadedSegments returns the live list itself.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Download
{
    /// <summary>
    /// Copies the stored data of revisions, segment by segment and still compressed, into
    /// external storage files named after baseFilePath, one file per segment, so the server can
    /// later mark that data as archived under the same volume guid.
    /// </summary>
    public class ArchiveFileDownloader
    {
        public ArchiveFileDownloader(Guid volume, string baseFilePath)
        {
            mVolume = volume;
            mBaseFilePath = baseFilePath;
        }

        /// <summary>
        /// Only queues the revision; DownloadAll does the work.
        /// </summary>
        public void Download(
            IItemHandler itemHandler,
            RepositorySpec repSpec,
            DownloadFileInfo fileInfo)
        {
            mPending.Add(new KeyValuePair<IItemHandler, DownloadFileInfo>(itemHandler, fileInfo));
        }

        public void DownloadAll()
        {
            foreach (KeyValuePair<IItemHandler, DownloadFileInfo> pending in mPending)
                DownloadRevision(pending.Key, pending.Value.RevInfo.RepId, pending.Value.RevIdToDownload);

            mPending.Clear();
        }

        public List<DownloadedSegment> GetDownloadedSegments()
        {
            return mSegments;
        }

        public long GetTotalBytesDownloaded()
        {
            return mTotalBytes;
        }

        void DownloadRevision(IItemHandler itemHandler, RepId repId, long revId)
        {
            // The requested segment counts up from 0, and the loop stops on the packet's
            // last-segment flag. Example: data in three segments gives requests 0, 1 and 2, three
            // files and three records, with Last true only on the third.
            ulong segment = 0;
            bool bLast;
            do
            {
                DataPacket packet = itemHandler.GetObjectData(
                    repId, revId, EnumDataType.enData, segment);

                PacketFileReader reader = packet.GetReader();
                PacketFileReader.FileData data;
                try
                {
                    data = reader.ReadFileData();
                }
                finally
                {
                    // The reader is closed even when reading throws, and before anything is
                    // written.
                    reader.CloseRead();
                }

                // Null data counts as zero bytes; that segment still gets its file and record and
                // adds nothing to the total.
                int size = data.Data == null ? 0 : data.Data.Length;
                WriteSegment(repId, revId, data, size);

                bLast = data.bLastSegment;

                DownloadedSegment downloaded = new DownloadedSegment();
                downloaded.RevId = revId;
                // The recorded number is the one read from the packet, not the request counter.
                downloaded.Segment = data.segment;
                downloaded.Last = bLast;
                mSegments.Add(downloaded);

                mTotalBytes += size;
                segment++;
            }
            while (!bLast);
        }

        void WriteSegment(RepId repId, long revId, PacketFileReader.FileData data, int size)
        {
            // The name combines repository, revision, segment and base path, so each segment gets
            // its own file; the writer is closed even when writing throws.
            ExternalStorageDataWriter writer = new ExternalStorageDataWriter(
                ExternalDataInfo.NewFileName(repId, revId, data.segment, mBaseFilePath));
            try
            {
                writer.WriteData(mVolume, size, data);
            }
            finally
            {
                writer.Close();
            }
        }

        readonly Guid mVolume;
        readonly string mBaseFilePath;
        readonly List<KeyValuePair<IItemHandler, DownloadFileInfo>> mPending =
            new List<KeyValuePair<IItemHandler, DownloadFileInfo>>();
        readonly List<DownloadedSegment> mSegments = new List<DownloadedSegment>();
        /// <summary>
        /// Sum of segment data lengths over every DownloadAll call.
        /// </summary>
        long mTotalBytes;
    }
}
