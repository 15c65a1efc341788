/*
 * Writes downloaded file data from data packets to disk. A PacketFileReader yields records, and
 * each record's object id is matched to a DownloadFileInfo. If the record is archived, its content
 * is first fetched as external data; it is then uncompressed into a pooled buffer and either
 * handed to an ObjectDataWriter or turned into a real symlink. UncompressAndWriteSmallFiles walks
 * every record of one packet, while UncompressAndWriteSegment consumes one record for one file,
 * and big files are written at their segment's offset. When bStopOnException is false, failures
 * are stored in the info's error field and count as zero bytes; otherwise they propagate.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common.Serialization;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;
using Codice.Utils.Buffers;

namespace Codice.Client.BaseCommands.Download
{
    public class DownloadDiskWriter
    {
        /// <summary>
        /// Outcome of one small-files packet: total uncompressed bytes written, the infos treated
        /// as downloaded, and the infos left missing; MissingFiles starts empty and is filled by
        /// UncompressAndWriteSmallFiles.
        /// </summary>
        internal struct UncompressAndWriteSmallFilesResult
        {
            internal readonly int WrittenBytes;
            internal readonly List<DownloadFileInfo> MissingFiles;
            internal readonly List<DownloadFileInfo> DownloadedFiles;

            internal UncompressAndWriteSmallFilesResult(
                int writtenBytes,
                List<DownloadFileInfo> downloadedFiles)
            {
                WrittenBytes = writtenBytes;
                DownloadedFiles = downloadedFiles;
                MissingFiles = new List<DownloadFileInfo>();
            }
        }

        /// <summary>
        /// Outcome of writing one segment of one file; a WrittenBytes of -1 is the missing
        /// sentinel, so a real write of zero bytes is still not missing.
        /// </summary>
        internal struct UncompressAndWriteSegmentResult
        {
            internal readonly int WrittenBytes;
            internal readonly bool IsLastSegment;

            internal bool IsMissing
            {
                get { return WrittenBytes == -1; }
            }

            internal static UncompressAndWriteSegmentResult BuildMissing()
            {
                return new UncompressAndWriteSegmentResult(-1, false);
            }

            internal static UncompressAndWriteSegmentResult BuildWritten(
                int writtenBytes, bool bIsLastSegment)
            {
                return new UncompressAndWriteSegmentResult(writtenBytes, bIsLastSegment);
            }

            private UncompressAndWriteSegmentResult(
                int writtenBytes, bool bIsLastSegment)
            {
                WrittenBytes = writtenBytes;
                IsLastSegment = bIsLastSegment;
            }
        }

        /// <summary>
        /// Writes every file present in the packet, then gives each info the packet lacked a
        /// zero-length write; such an info counts as downloaded if its revision size is 0,
        /// otherwise as missing. Example: three infos and a packet holding two; the third ends in
        /// DownloadedFiles if its size is 0, or in MissingFiles if its size is 5.
        /// </summary>
        internal static UncompressAndWriteSmallFilesResult
            UncompressAndWriteSmallFiles(
                IList<DownloadFileInfo> infos,
                DataPacket packet,
                EolConversionFilter eolConversionFilter,
                StatTimer.KnownTimers uncompressTimer,
                StatTimer.KnownTimers writeTimer,
                bool bWriteSymlinks,
                IDownloadActions adjuster,
                ExternalData.RequestExternalDataPath requestExternalDataPath,
                bool bStopOnException)
        {
            // Keyed by the info itself, so it acts as a set of infos the packet covered; infos
            // sharing an object id each get their own key.
            Dictionary<DownloadFileInfo, DownloadFileInfo> processed =
                new Dictionary<DownloadFileInfo, DownloadFileInfo>();

            int writtenBytes = UncompressAndWriteSmallFilesPacket(
                infos, packet, eolConversionFilter, uncompressTimer, writeTimer,
                processed, bWriteSymlinks, adjuster, requestExternalDataPath, bStopOnException);

            UncompressAndWriteSmallFilesResult result =
                new UncompressAndWriteSmallFilesResult(
                    writtenBytes, new List<DownloadFileInfo>(processed.Keys));

            // Every info was in the packet, so nothing is missing; the list inside result is
            // shared, so infos added in the loop below land in it directly.
            if (processed.Count >= infos.Count)
                return result;

            foreach (DownloadFileInfo info in infos)
            {
                if (processed.ContainsKey(info))
                    continue;

                int writeTime = StatTimer.GetTime();

                // Writes no bytes at segment 0, with no symlink marker and bLastSegment false.
                WriteFile(
                    ObjectDataWriter.Build(info, eolConversionFilter),
                    info, 0, false, null, 0, false, adjuster, bStopOnException);

                StatTimer.UpdateTimer(writeTimer, writeTime);

                // An empty revision needs no data, so the empty write completes it.
                if (info.RevInfo.Size == 0)
                {
                    result.DownloadedFiles.Add(info);
                    continue;
                }

                result.MissingFiles.Add(info);
            }

            return result;
        }

        /// <summary>
        /// Consumes only the packet's first record: if it belongs to info.RevIdToDownload, it is
        /// written through the caller's writer, which is reused across that file's segments, and
        /// the result carries the last-segment flag. A null packet, an empty packet or a record for
        /// another object gives a missing result.
        /// </summary>
        internal static UncompressAndWriteSegmentResult
            UncompressAndWriteSegment(
                DownloadFileInfo info,
                ObjectDataWriter writer,
                DataPacket packet,
                StatTimer.KnownTimers uncompressTimer,
                StatTimer.KnownTimers writeTimer,
                bool bWriteSymlinks,
                IDownloadActions adjuster,
                ExternalData.RequestExternalDataPath requestExternalDataPath,
                bool bStopOnException)
        {
            if (packet == null)
                return UncompressAndWriteSegmentResult.BuildMissing();

            PacketFileReader packetFileReader = packet.GetReader();

            try
            {
                PacketFileReader.FileData fileData = new PacketFileReader.FileData();
                // Both buffers come from the shared pool and are returned in the finally below;
                // fileData.Data receives the raw record and outputBuffer is passed to the
                // uncompressor.
                fileData.Data = FlexibleBufferPool.Shared.TakeBufferUsingConfiguredWaitTime(
                    4194304);
                byte[] outputBuffer = FlexibleBufferPool.Shared.TakeBufferUsingConfiguredWaitTime(
                    4194304);
                try
                {
                    while (!packetFileReader.Eof())
                    {
                        int count = packetFileReader.ReadFileData(ref fileData);
                        // A record for another object means this packet does not hold the expected
                        // segment.
                        if (fileData.objId != info.RevIdToDownload)
                            break;

                        int writtenBytes = UncompressAndWriteFile(
                            writer, info, count, outputBuffer, uncompressTimer, writeTimer,
                            bWriteSymlinks, adjuster, bStopOnException, ref fileData, requestExternalDataPath);

                        // Returning inside the loop means at most one record is read per call.
                        return UncompressAndWriteSegmentResult.BuildWritten(
                            writtenBytes, fileData.bLastSegment);
                    }

                    // No matching record: raw-mode files get an empty append and others an empty
                    // write at offset 0, then the segment is reported missing.
                    if (info.IsRawMode)
                    {
                        writer.Append(null, 0, false);
                        return UncompressAndWriteSegmentResult.BuildMissing();
                    }

                    writer.WritePartialOnOffset(0, null, 0);
                    return UncompressAndWriteSegmentResult.BuildMissing();
                }
                finally
                {
                    FlexibleBufferPool.Shared.ReturnBuffer(outputBuffer);
                    FlexibleBufferPool.Shared.ReturnBuffer(fileData.Data);
                }
            }
            finally
            {
                // Runs after the buffers go back to the pool, on every path including exceptions.
                packetFileReader.CloseRead();
            }
        }

        /// <summary>
        /// Walks every record in the packet, finds the info or infos for each object id, writes
        /// each one and sums the uncompressed bytes; each info reached is recorded in processed. A
        /// null packet writes nothing and returns 0.
        /// </summary>
        static int UncompressAndWriteSmallFilesPacket(
            IList<DownloadFileInfo> infos,
            DataPacket packet,
            EolConversionFilter eolConversionFilter,
            StatTimer.KnownTimers uncompressTimer,
            StatTimer.KnownTimers writeTimer,
            Dictionary<DownloadFileInfo, DownloadFileInfo> processed,
            bool bWriteSymlinks,
            IDownloadActions adjuster,
            ExternalData.RequestExternalDataPath requestExternalDataPath,
            bool bStopOnException)
        {
            if (packet == null)
                return 0;

            int ret = 0;

            PacketFileReader packetFileReader = packet.GetReader();

            try
            {
                PacketFileReader.FileData fileData = new PacketFileReader.FileData();
                fileData.Data = FlexibleBufferPool.Shared.TakeBufferUsingConfiguredWaitTime(
                    4194304);
                byte[] outputBuffer = FlexibleBufferPool.Shared.TakeBufferUsingConfiguredWaitTime(
                    4194304);
                try
                {
                    // Built once per packet; it tells object ids requested by a single info apart
                    // from ids requested by several.
                    DownloadFileInfoFinder infoFinder = DownloadFileInfoFinder.Build(infos);

                    while (!packetFileReader.Eof())
                    {
                        int count = packetFileReader.ReadFileData(ref fileData);

                        DownloadFileInfo info;
                        if (infoFinder.TryGetUniqueFileInfo(fileData.objId, out info))
                        {
                            // Marked before writing, so a file whose write fails and is recorded
                            // in info.error still counts as processed and is not reported missing.
                            processed[info] = info;

                            ret += UncompressAndWriteFile(
                                ObjectDataWriter.Build(info, eolConversionFilter),
                                info, count, outputBuffer, uncompressTimer, writeTimer,
                                bWriteSymlinks, adjuster, bStopOnException, ref fileData,
                                requestExternalDataPath);

                            continue;
                        }

                        List<DownloadFileInfo> duplicatedFileInfos;
                        // An id that is not unique is expected to be duplicated; the assertion
                        // covers records whose id no info requested.
                        CmAssert.AssertTrue(
                            infoFinder.TryGetDuplicatedFileInfos(
                            fileData.objId, out duplicatedFileInfos));

                        // Several outputs share one object, so the same record is uncompressed and
                        // written once per info; two infos of one revision add its uncompressed
                        // size to ret twice.
                        foreach (DownloadFileInfo duplicatedFileInfo in duplicatedFileInfos)
                        {
                            processed[duplicatedFileInfo] = duplicatedFileInfo;
                            ret += UncompressAndWriteFile(
                                ObjectDataWriter.Build(duplicatedFileInfo, eolConversionFilter),
                                duplicatedFileInfo, count, outputBuffer, uncompressTimer, writeTimer,
                                bWriteSymlinks, adjuster, bStopOnException, ref fileData,
                                requestExternalDataPath);
                        }
                    }
                    return ret;
                }
                finally
                {
                    FlexibleBufferPool.Shared.ReturnBuffer(outputBuffer);
                    FlexibleBufferPool.Shared.ReturnBuffer(fileData.Data);
                }
            }
            finally
            {
                packetFileReader.CloseRead();
            }
        }

        /// <summary>
        /// Turns one record into file content: archived records are resolved through external data,
        /// then the bytes are uncompressed and passed to Write. Returns the uncompressed size, or 0
        /// when the data is purged or an error is recorded instead of thrown.
        /// </summary>
        static int UncompressAndWriteFile(
            ObjectDataWriter writer,
            DownloadFileInfo info,
            int dataSize,
            byte[] outputBuffer,
            StatTimer.KnownTimers uncompressTimer,
            StatTimer.KnownTimers writeTimer,
            bool bWriteSymlinks,
            IDownloadActions adjuster,
            bool bStopOnException,
            ref PacketFileReader.FileData data,
            ExternalData.RequestExternalDataPath requestExternalDataPath)
        {
            try
            {
                // An archived record holds a serialized ExternalDataInfo instead of the content.
                if (data.IsArchivedData())
                {
                    ExternalDataInfo externalDataInfo = ExternalDataInfo.FromByteArray(data.Data);
                    if (externalDataInfo == null)
                        throw ExternalData.BuildUnableToRetrieveDataException(
                            data.segment, null, info.outputfile);

                    // Purged content cannot be fetched: the info is flagged, and unless stopping,
                    // the message goes into info.error and nothing is written.
                    if (externalDataInfo.IsPurgedData)
                    {
                        info.bIsPurged = true;

                        CmClientException purgedException =
                            ExternalData.BuildPurgedDataException(data.objId, info.outputfile);

                        if (bStopOnException)
                            throw purgedException;

                        info.error = purgedException.Message;
                        return 0;
                    }

                    // Replaces the record's data with the fetched content and updates its size, so
                    // the steps below run as they do for inline data.
                    dataSize = ExternalData.ReadExternalData(
                        ref data, info.outputfile, requestExternalDataPath);
                }

                // Counts the size before uncompression.
                StatTimer.AddAmount(StatTimer.KnownAmounts.DownloadedDataSize, dataSize);

                int uncompressedSize = 0;

                // The record's compression field, cast to EnumCompressionType, selects the
                // algorithm.
                byte[] uncompressed = Uncompressor.Uncompress(
                    (EnumCompressionType)data.compression,
                    data.Data,
                    dataSize,
                    outputBuffer,
                    uncompressTimer,
                    out uncompressedSize);

                Write(writer, info, data.segment, data.bLastSegment, uncompressed,
                    uncompressedSize, writeTimer, bWriteSymlinks, adjuster,
                    bStopOnException);

                return uncompressedSize;
            }
            catch (Exception ex)
            {
                if (bStopOnException)
                    throw;

                info.error = DownloadErrorMessage.GetFromException(ex);
                return 0;
            }
        }

        /// <summary>
        /// Chooses between creating a real symlink and writing bytes into a file, timing either
        /// under writeTimer.
        /// </summary>
        static void Write(
            ObjectDataWriter writer,
            DownloadFileInfo info,
            ulong numSegment,
            bool bLastSegment,
            byte[] data,
            int dataLen,
            StatTimer.KnownTimers writeTimer,
            bool bWriteSymlinks,
            IDownloadActions adjuster,
            bool bStopOnException)
        {
            int time = StatTimer.GetTime();

            bool bIsSymLink = Codice.CM.Common.EnumRevisionType.enSymLink == info.RevInfo.Type;

            // A real link is made only when the caller allows it, symlinks are supported, the
            // revision is a symlink and the info does not ask for the target to be stored as file
            // content.
            bool bWriteSymlinkUnicode = bWriteSymlinks &&
                SymlinkSupport.IsUnixOrEnabled() &&
                bIsSymLink &&
                !info.bWriteSymlinkContentToFile;

            if (bWriteSymlinkUnicode)
            {
                WriteSymLink(info, data, dataLen, bStopOnException);
            }
            else
            {
                // A symlink stored as a regular file gets the marker prefix, requested by passing
                // bIsSymLink as bWriteSymlinkUnicodeBom.
                WriteFile(writer,
                    info, numSegment, bLastSegment, data, dataLen, bIsSymLink,
                    adjuster, bStopOnException);
            }

            StatTimer.UpdateTimer(writeTimer, time);
        }

        /// <summary>
        /// Opens the writer, prepends the marker if asked, writes the data, closes, then adjusts
        /// attributes; the writer's lock is released last, after the attribute changes. Errors are
        /// rethrown or stored in info.error.
        /// </summary>
        static void WriteFile(
            ObjectDataWriter writer,
            DownloadFileInfo info,
            ulong numSegment,
            bool bLastSegment,
            byte[] data,
            int dataLen,
            bool bWriteSymlinkUnicodeBom,
            IDownloadActions adjuster,
            bool bStopOnException)
        {
            // Skips the marker when the content already begins with it, so the prefix is never
            // doubled.
            bWriteSymlinkUnicodeBom =
                bWriteSymlinkUnicodeBom && !StartsWithSymlinkUnicodeBom(data, dataLen);

            bool bIsOpen = false;

            try
            {
                try
                {
                    bIsOpen = writer.Open();

                    if (bWriteSymlinkUnicodeBom)
                        writer.Append(SymlinkUnicodeBom, SymlinkUnicodeBom.Length, false);

                    // Big files are written at their segment's position, so segment 3 lands at
                    // offset 3 * MAX_FRAGMET_SIZE; other files append, with bLastSegment telling
                    // the writer the content ends here.
                    info.bWritten = info.IsBigFile ?
                        writer.WritePartialOnOffset(
                            (long)numSegment * BaseServices.MAX_FRAGMET_SIZE, data, dataLen) :
                        writer.Append(data, dataLen, bLastSegment);
                }
                finally
                {
                    // Closes only what Open reported as opened.
                    if (bIsOpen)
                        writer.Close();
                }

                // The file on disk differs from the revision content by the marker, so the hash is
                // recomputed from the file and the size includes the marker: 10 data bytes give
                // 12.
                if (bWriteSymlinkUnicodeBom && info.bCalculateFileInfo)
                {
                    info.SetLocalFileHash(BaseServices.CalcHashCode(info.outputfile));
                    info.SetLocalFileSize(SymlinkUnicodeBom.Length + dataLen);
                }

                if (bIsOpen && adjuster != null)
                    adjuster.AdjustFileAttributes(info);
            }
            catch (Exception ex)
            {
                if (bStopOnException)
                    throw;

                info.error = DownloadErrorMessage.GetFromException(ex);
            }
            finally
            {
                // Runs even on failure, after AdjustFileAttributes, whenever Open succeeded.
                if (bIsOpen)
                    writer.ReleaseLock();
            }
        }

        /// <summary>
        /// Compares only the first two bytes; data shorter than the marker, including null data
        /// with length 0, never matches.
        /// </summary>
        static bool StartsWithSymlinkUnicodeBom(byte[] data, int dataLen)
        {
            return dataLen >= SymlinkUnicodeBom.Length &&
                data[0] == SymlinkUnicodeBom[0] && data[1] == SymlinkUnicodeBom[1];
        }

        /// <summary>
        /// Creates or updates a symlink at info.outputfile whose target is the data decoded with
        /// Encoding.Unicode.
        /// </summary>
        static void WriteSymLink(
            DownloadFileInfo info, byte[] data, int dataLen, bool bStopOnException)
        {
            try
            {
                if (data == null)
                    throw new CmException("CANNOT_CREATE_SYMLINK");

                string symlinkContent = System.Text.Encoding.Unicode.GetString(
                    data, 0, dataLen);

                // On Windows, the separators in the target are fixed before the link is created.
                if (PlatformIdentifier.IsWindows())
                    symlinkContent = Platform.FixSymlinkTargetSeparator(symlinkContent);

                if (!BaseServices.Symlink.Update(info.outputfile, symlinkContent))
                    throw new CmException("CANNOT_CREATE_WINDOWS_SYMLINK",
                        new object[] { info.outputfile, symlinkContent });

                info.bWritten = true;

                // Local file info is filled only on request; the size comes from the revision and
                // the hash from the target string, not from bytes on disk.
                if (!info.bCalculateFileInfo)
                    return;

                info.SetLocalFileTimestamp(
                    BaseServices.Symlink.GetSymlinkLastWriteTimeUtc(info.outputfile));
                info.SetLocalFileSize(info.RevInfo.Size);
                info.SetLocalFileHash(BaseServices.CalcHashCodeForString(symlinkContent));
            }
            catch (Exception ex)
            {
                if (bStopOnException)
                    throw;

                // Builds the same message as DownloadErrorMessage.GetFromException, inline.
                info.error = Localization.GetCorrectExceptionMessage(ex.Message);

                if (ClientConfig.Get().DumpStackTrace())
                    info.error = info.error + " " + ex.StackTrace;
            }
        }

        /// <summary>
        /// Prefix written ahead of symlink content stored as a regular file;
        /// StartsWithSymlinkUnicodeBom checks for it.
        /// </summary>
        static byte[] SymlinkUnicodeBom = new byte[] { 0xFF, 0xFE };
    }
}
