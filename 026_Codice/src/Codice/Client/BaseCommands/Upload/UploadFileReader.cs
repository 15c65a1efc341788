/*
 * Runs a fixed number of thread-pool workers that take file descriptions from an
 * UploadReaderQueue. Each worker reads the file, or a symlink's target text, into pooled buffers
 * of at most BaseServices.MAX_FRAGMET_SIZE bytes and wraps each chunk in an UploadFragment
 * numbered from segment 0. Fragments that still need hashing, and every segment 0, go to the read
 * queue consumed by UploadHasher; the rest go straight to the hashed queue. Build creates the
 * instance and starts the workers, and WaitForThreadsFinish blocks until each worker has left its
 * loop on a null dequeue, on cancellation or after an error reported to the shared
 * FileUploadProgress.
 */
using System;

namespace Codice.Client.BaseCommands.Upload
{
    /// <summary>
    /// Thread pool that retrieves files
    /// and queues fragments
    /// </summary>
    internal class UploadFileReader
    {
        /// <summary>
        /// Passed to FlexibleBufferPool.TakeBuffer as its wait limit each time a worker asks for a
        /// buffer.
        /// </summary>
        private const int READER_WAIT_TIME = 66000;

        private UploadReaderQueue mPendingToReadFiles;
        private FragmentQueue mReadFragments;
        private FragmentQueue mHashedFragments;
        private CompressionFilter mCompressionFilter;
        /// <summary>
        /// Sized to numReaders; each worker signals it exactly once from its finally block.
        /// </summary>
        private RunningThreadsBarrier mReadersBarrier;
        private FileUploadProgress mProgress;

        /// <summary>
        /// Private so that instances come only from Build, which also starts the workers.
        /// </summary>
        UploadFileReader(
            int numReaders,
            CompressionFilter compressionFilter,
            UploadReaderQueue pendingToReadFiles,
            FragmentQueue readFragments,
            FragmentQueue hashedFragments,
            FileUploadProgress progress)
        {
            mReadersBarrier = new RunningThreadsBarrier(numReaders);
            mCompressionFilter = compressionFilter;
            mPendingToReadFiles = pendingToReadFiles;
            mReadFragments = readFragments;
            mHashedFragments = hashedFragments;
            mProgress = progress;
        }

        internal static UploadFileReader Build(
            int numReaders,
            CompressionFilter compressionFilter,
            UploadReaderQueue pendingToReadFiles,
            FragmentQueue readFragments,
            FragmentQueue hashedFragments,
            FileUploadProgress progress)
        {
            FileUploaderLogger.Log.InfoFormat("Using {0} upload readers", numReaders);

            UploadFileReader result = new UploadFileReader(
                numReaders, compressionFilter, pendingToReadFiles,
                readFragments, hashedFragments, progress);

            // All workers share the same queues, filter and progress object, so they compete for
            // files on one pending queue.
            for (int i = 0; i < numReaders; i++)
                System.Threading.ThreadPool.QueueUserWorkItem(
                    new System.Threading.WaitCallback(result.FileReaderThread));

            return result;
        }

        internal static void EnqueueFragment(
            UploadFragment fragment,
            FragmentQueue readFragments,
            FragmentQueue hashedFragments)
        {
            // A file without hashing still sends segment 0 through the hasher, which records an
            // empty hash for it; e.g. a three-segment unhashed file sends segment 0 to
            // readFragments and segments 1 and 2 to hashedFragments, while a hashed file sends all
            // three to readFragments.
            if (fragment.Segment == 0 || fragment.HashProvider != null)
            {
                readFragments.Enqueue(fragment);
                return;
            }

            hashedFragments.Enqueue(fragment);
        }

        internal void WaitForThreadsFinish()
        {
            mReadersBarrier.WaitForThreadsFinish();
        }

        void FileReaderThread(object state)
        {
            try
            {
                UploadFileInfo file;

                // Dequeue blocks until a file is available and returns null once the queue is
                // finished and empty or disabled, which ends this worker.
                while ((file = mPendingToReadFiles.Dequeue()) != null)
                {
                    // Checked once per file, so a file already dequeued when cancellation is seen
                    // is dropped unread.
                    if (mProgress.IsCancelled())
                        break;

                    // Symlinks are sent as their target text only on Unix or when symlink support
                    // is enabled; otherwise they fall through to UploadFile and are opened by path
                    // like a regular file.
                    if (Client.Common.SymlinkSupport.IsUnixOrEnabled() && file.RevType == CM.Common.EnumRevisionType.enSymLink)
                    {
                        UploadLink(file);
                        continue;
                    }

                    UploadFile(file);
                }
            }
            catch (Exception ex)
            {
                // An exception stops only this worker; it is logged and stored in the shared
                // progress object.
                FileUploaderLogger.Log.ErrorFormat("Error reading files: {0}. {1}", ex.Message, ex.StackTrace);
                mProgress.SetError(ex);
            }
            finally
            {
                // Runs on every exit path, so WaitForThreadsFinish cannot hang on a worker that
                // failed.
                mReadersBarrier.AddFinishedThread();
                CM.Common.CmCallContext.Current.Clean();
            }
        }

        void UploadLink(UploadFileInfo fileInfo)
        {
            string symlink = Client.Common.Platform.GetSymlinkTarget(fileInfo.Path);
            // A target that cannot be read fails the whole worker through the catch in
            // FileReaderThread.
            if (symlink == null)
                throw new CM.Common.CmException("CANT_RETRIEVE_SYMLINK_TARGET", fileInfo.Path);

            // Backslashes become forward slashes, so a target "a\b" is stored as "a/b".
            symlink = symlink.Replace("\\", "/");

            HashProvider hashProvider = fileInfo.bCalculateHash ? new HashProvider() : null;

            // A link is always a single text segment, numbered 0 and marked last, compressed with
            // ZLib regardless of the compression filter.
            var dataInfo = new CM.Common.ObjectDataInfoWithSize();
            dataInfo.bBinary = false;
            dataInfo.bLastSegment = true;
            dataInfo.CompressionType = CM.Common.EnumCompressionType.ZLib;

            try
            {
                int tick = Environment.TickCount;

                // The buffer is sized from the UTF-16 byte count, two bytes per character for
                // common text; e.g. "a/b" needs 6 bytes.
                dataInfo.Data = Utils.Buffers.FlexibleBufferPool.Shared
                    .TakeBuffer(System.Text.Encoding.Unicode.GetByteCount(symlink), READER_WAIT_TIME);
                dataInfo.Length = System.Text.Encoding.Unicode.GetBytes(symlink, 0, symlink.Length, dataInfo.Data, dataInfo.Length);

                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerReadFile, tick);

                UploadFragment fragment = new UploadFragment(
                    fileInfo.NewRevId,
                    fileInfo.Path,
                    fileInfo.FileSize,
                    dataInfo,
                    hashProvider,
                    0);

                EnqueueFragment(fragment, mReadFragments, mHashedFragments);
            }
            catch
            {
                // Before the fragment is enqueued the buffer still belongs to this method, so it
                // goes back to the pool before the exception is rethrown.
                Utils.Buffers.FlexibleBufferPool.Shared.ReturnBuffer(dataInfo.Data);
                dataInfo.Data = null;

                throw;
            }
        }

        void UploadFile(UploadFileInfo fileInfo)
        {
            // Every revision type other than enTextFile is sent as binary.
            bool bBinaryFile = fileInfo.RevType != CM.Common.EnumRevisionType.enTextFile;

            CM.Common.EnumCompressionType compressionType =
                GetCompressionType(fileInfo.Path);

            // One HashProvider is shared by all segments of the file, so the hasher accumulates
            // the hash across them in segment order.
            HashProvider hashProvider = fileInfo.bCalculateHash ?
                new HashProvider() : null;

            System.IO.FileStream fileStrm = null;
            CM.Common.ObjectDataInfoWithSize dataInfo = null;

            try
            {
                int tick = Environment.TickCount;

                // FileShare.ReadWrite lets the file be opened even while another process has it
                // open for writing.
                fileStrm = new System.IO.FileStream(
                    fileInfo.Path, System.IO.FileMode.Open,
                    System.IO.FileAccess.Read,
                    System.IO.FileShare.ReadWrite);

                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerReadFile, tick);

                ulong segment = 0;
                do
                {
                    dataInfo = new CM.Common.ObjectDataInfoWithSize();
                    dataInfo.bBinary = bBinaryFile;
                    dataInfo.CompressionType = compressionType;
                    dataInfo.bLastSegment = false;

                    tick = Environment.TickCount;
                    int dataLength = (int) BaseServices.MAX_FRAGMET_SIZE;
                    // When the rest of the file fits in one fragment it becomes the last segment;
                    // with maximum size M, a 2.5M file gives segments of M, M and 0.5M, a file of
                    // exactly M gives one segment, and an empty file gives one empty last segment.
                    if (fileStrm.Position + BaseServices.MAX_FRAGMET_SIZE >= fileStrm.Length)
                    {
                        dataLength = (int)(fileStrm.Length - fileStrm.Position);
                        dataInfo.bLastSegment = true;
                    }

                    dataInfo.Data = Utils.Buffers.FlexibleBufferPool.Shared
                        .TakeBuffer(dataLength, READER_WAIT_TIME);
                    // Length stores the bytes actually read, which may be fewer than requested;
                    // the loop ends on bLastSegment, not on the read count.
                    dataInfo.Length = fileStrm.Read(dataInfo.Data, 0, dataLength);

                    StatTimer.UpdateTimer(StatTimer.KnownTimers.timerReadFile, tick);

                    UploadFragment fragment = new UploadFragment(
                        fileInfo.NewRevId,
                        fileInfo.Path,
                        fileInfo.FileSize,
                        dataInfo,
                        hashProvider,
                        segment);

                    EnqueueFragment(fragment, mReadFragments, mHashedFragments);

                    segment++;
                }
                while (!dataInfo.bLastSegment);
            }
            catch
            {
                // Returns the buffer of the segment being built when the failure occurred, then
                // rethrows to the worker.
                if (dataInfo != null)
                {
                    Utils.Buffers.FlexibleBufferPool.Shared.ReturnBuffer(dataInfo.Data);
                    dataInfo.Data = null;
                }
                throw;
            }
            finally
            {
                // The stream is closed whether reading succeeded or failed.
                if (fileStrm != null)
                    fileStrm.Close();
            }
        }

        /// <summary>
        /// Asks the compression filter which compression matches the path and records the time
        /// taken under timerGetCompressType.
        /// </summary>
        CM.Common.EnumCompressionType GetCompressionType(string path)
        {
            int tick = Environment.TickCount;
            CM.Common.EnumCompressionType result = mCompressionFilter.MatchedCompression(path);
            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerGetCompressType, tick);
            return result;
        }
    }
}
