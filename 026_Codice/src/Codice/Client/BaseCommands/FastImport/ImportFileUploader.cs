/*
 * Sends one blob at a time to a FileUploader as numbered segments, and collects the resulting
 * hashes with Flush. Each segment's bytes come from the import file at the blob's recorded
 * position, from a randomly picked file in a data directory, or from random made-up bytes. The
 * reader's stream position is saved before each blob and restored afterwards, so line parsing can
 * continue where it left off. Symlink segments are re-encoded from ASCII to UTF-16 before they are
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Codice.Utils;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Client.BaseCommands.Import;
using Codice.Client.Common.Connection;
using Codice.Utils.Buffers;

namespace Codice.Client.BaseCommands.FastImport
{
    class ImportFileUploader
    {
        internal ImportFileUploader(
            ImportFileReader reader, bool madeUpData, string directoryData,
            FileUploader uploader)
        {
            mReader = reader;
            mbMadeUpData = madeUpData;
            mDirectoryData = directoryData;
            mUploader = uploader;
        }

        /// <summary>
        /// A hash is computed locally only when the blob has none yet. Any failure cancels the
        /// uploader before the exception is rethrown.
        /// </summary>
        internal void UploadBlob(
            RepositoryInfo repInfo, Blob blob,
            long newRevId, EnumRevisionType revType,
            EnumCompressionType compressionType)
        {
            try
            {
                UploadBlob(blob, newRevId, revType, compressionType, blob.Hash == null);
            }
            catch (Exception)
            {
                mUploader.Cancel();
                throw;
            }
        }

        internal List<string> Flush()
        {
            return mUploader.Flush();
        }

        void UploadBlob(Blob blob, long newRevId, EnumRevisionType revType,
            EnumCompressionType compressionType, bool bCalculateHash)
        {
            ulong iSegment = 0;

            // Every revision type except text files is sent as binary.
            bool bBinary = revType != EnumRevisionType.enTextFile;
            HashProvider hProvider = bCalculateHash ? new HashProvider() : null;

            ObjectDataInfoWithSize odi = null;

            long savedInputPos = mReader.StartBlobRead(blob);

            try
            {
                // Made up data always uses a fixed blob size
                if (mbMadeUpData) blob.Size = 1000;
                // When a data directory is given and made-up data is off, the blob's size is
                // replaced by the size of a randomly picked file from that directory.
                string fileDataPath = null;
                if (!mbMadeUpData && mDirectoryData != null && mDirectoryData != string.Empty)
                {
                    fileDataPath = mReader.GetFileDataPath(mDirectoryData);
                    blob.Size = new System.IO.FileInfo(fileDataPath).Length;
                }

                do
                {
                    odi = new ObjectDataInfoWithSize();
                    odi.bBinary = bBinary;
                    odi.CompressionType = compressionType;
                    odi.bLastSegment = false;

                    // Segments are MAX_FRAGMET_SIZE bytes long. The segment that reaches blob.Size
                    // is the last one and is shorter. For example, with fragment size F and a blob
                    // of 2.5F, segments 0 and 1 hold F bytes each and segment 2 holds 0.5F. A
                    // zero-size blob yields a single, empty last segment.
                    int fragmentSize = (int)BaseServices.MAX_FRAGMET_SIZE;
                    long pos = (long)iSegment * fragmentSize;
                    if (pos + fragmentSize >= blob.Size)
                    {
                        odi.bLastSegment = true;
                        fragmentSize = (int)(blob.Size - pos);
                    }

                    int timer = Environment.TickCount;

                    // Takes a buffer from the shared pool, waiting up to READER_WAIT_TIME ms.
                    // odi.Length, not the buffer's length, carries the number of valid bytes.
                    odi.Data = FlexibleBufferPool.Shared.TakeBuffer(fragmentSize, READER_WAIT_TIME);

                    // A directory file is read at the segment's offset. Otherwise ReadData reads
                    // from the stream, which StartBlobRead positioned at the blob's start.
                    odi.Length = fileDataPath != null
                        ? ReadFileSegment(fileDataPath, pos, fragmentSize, odi.Data)
                        : ReadData(fragmentSize, fileDataPath, odi.Data);

                    if (revType == EnumRevisionType.enSymLink)
                    {
                        // Encoding of symlinks is UTF-16. The size of the buffer is not valid
                        // if the default encoding is UTF-8
                        char[] chars = ASCIIEncoding.ASCII.GetChars(odi.Data, 0, odi.Length);
                        // UTF-16 can need more bytes than the ASCII input, so the pooled buffer is
                        // exchanged for a larger one when it is too small.
                        int byteCount = System.Text.UnicodeEncoding.Unicode.GetByteCount(chars);

                        if (odi.Data.Length < byteCount)
                        {
                            // Buffer is smaller, we need to get a new one from the pool.
                            FlexibleBufferPool.Shared.ReturnBuffer(odi.Data);
                            odi.Data = null;

                            odi.Data = FlexibleBufferPool.Shared.TakeBuffer(byteCount, READER_WAIT_TIME);
                        }

                        odi.Length = System.Text.UnicodeEncoding.Unicode.GetBytes(chars, 0, chars.Length, odi.Data, 0);
                    }

                    StatTimer.UpdateTimer(StatTimer.KnownTimers.timerReadFile, timer);

                    mUploader.UploadObjectDataInfo(
                        newRevId, odi, iSegment, hProvider, 0);

                    iSegment++;
                }
                while (!odi.bLastSegment);
            }
            catch
            {
                // Only the segment that was being built when the exception occurred has its buffer
                // returned to the pool here.
                if (odi != null)
                {
                    FlexibleBufferPool.Shared.ReturnBuffer(odi.Data);
                    odi.Data = null;
                }

                throw;
            }
            finally
            {
                // Restores the reader's stream position on success and on failure alike.
                mReader.EndBlobRead(savedInputPos);
            }
        }

        /// <summary>
        /// Picks the byte source for one segment. The made-up branch fills the whole buffer and
        /// ignores fragmentSize.
        /// </summary>
        int ReadData(int fragmentSize, string fileDataPath, byte[] data)
        {
            if (mbMadeUpData)
                return mReader.MadeUpRandomData(data);
            else if (mDirectoryData != null && mDirectoryData != string.Empty)
                return mReader.ReadFileData(fileDataPath, data);
            else
                return mReader.ReadBlobFragment(fragmentSize, data);
        }

        /// <summary>
        /// Reads up to length bytes from offset, looping because a single Read can return fewer
        /// bytes. It returns fewer than length only at end of file.
        /// </summary>
        static int ReadFileSegment(string path, long offset, int length, byte[] data)
        {
            using (System.IO.FileStream fs = new System.IO.FileStream(
                path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                fs.Seek(offset, System.IO.SeekOrigin.Begin);
                int total = 0;
                while (total < length)
                {
                    int read = fs.Read(data, total, length - total);
                    if (read == 0) break;
                    total += read;
                }
                return total;
            }
        }

        ImportFileReader mReader;
        bool mbMadeUpData;
        string mDirectoryData;
        FileUploader mUploader;

        /// <summary>
        /// 66 seconds, expressed in milliseconds.
        /// </summary>
        private const int READER_WAIT_TIME = 66 * 1000;
    }
}
