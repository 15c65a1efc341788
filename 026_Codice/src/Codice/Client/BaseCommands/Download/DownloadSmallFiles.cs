/*
 * Fetches the data of a batch of small files in one request: it collects the distinct revision
 * ids, asks RevisionDataHandler for them through the given packet downloader and logs the batch
 * size and elapsed time.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Download
{
    internal static class DownloadSmallFiles
    {
        internal static DataPacket Download(
            RepositoryInfo repInfo,
            DownloadFileInfo[] infos,
            StandardDataPacketDownloader packetDownloader)
        {
            // An empty batch returns null without contacting the server, so callers must handle a
            // null packet.
            if (infos.Length == 0)
                return null;

            long[] revIds = GetRevIdsToDownload(infos);
            float size = GetMegaBytes.FromBytes(GetSize(infos));

            int start = StatTimer.GetTime();
            mLog.DebugFormat("DownloadToFiles. Going to download {0} small files. {1:f3} mb",
                infos.Length, size);

            DataPacket dataPacket = RevisionDataHandler.GetRevisionsData(
                repInfo, revIds, packetDownloader);

            mLog.DebugFormat("DownloadToFiles. Downloaded {0} small files. {1:f3} mb. {2} ms",
                infos.Length, size, StatTimer.GetTime() - start);

            return dataPacket;
        }

        /// <summary>
        /// Deduplicates through dictionary keys, so several files pointing to the same revision are
        /// requested once: ids 5, 5, 7 give two entries.
        /// </summary>
        static long[] GetRevIdsToDownload(DownloadFileInfo[] infos)
        {
            Dictionary<long, object> ids = new Dictionary<long, object>();

            foreach (DownloadFileInfo fileInfo in infos)
                ids[fileInfo.RevIdToDownload] = null;

            long[] result = new long[ids.Count];

            int i = 0;

            foreach(long key in ids.Keys)
                result[i++] = key;

            return result;
        }

        /// <summary>
        /// Sums every entry including repeated revisions, so the logged size can exceed the bytes
        /// actually requested.
        /// </summary>
        static long GetSize(DownloadFileInfo[] infos)
        {
            long size = 0;

            foreach (DownloadFileInfo fileInfo in infos)
                size += fileInfo.RevInfo.Size;

            return size;
        }

        static readonly ILog mLog = LogManager.GetLogger("FileDownloader");
    }
}
