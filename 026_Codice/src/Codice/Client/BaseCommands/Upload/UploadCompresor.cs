/*
 * Runs the compression and optional encryption stage of the upload pipeline. Build starts the
 * configured number of FileCompressorThread workers on the thread pool. Each worker takes
 * fragments from the hashed queue, compresses their data through the shared buffer pool, and
 * encrypts it when an encryptor exists. It then enqueues the fragment to the compressed queue that
 * the uploaders drain. Workers stop on a null dequeue, on cancellation, or on error, and each
 * reports to the barrier that WaitForFinish waits on.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Encryption;
using Codice.Client.Common;
using Codice.Client.Common.Encryption;
using Codice.Utils.Buffers;

namespace Codice.Client.BaseCommands.Upload
{
    internal class UploadCompresor
    {
        private UploadCompresor(
            RunningThreadsBarrier compressorBarrier,
            AesEncryptionService encryptor,
            FragmentQueue hashedFragments,
            FragmentQueue compressedFragments,
            FileUploadProgress progress)
        {
            mCompressorsBarrier = compressorBarrier;
            mEncryptor = encryptor;
            mHashedFragments = hashedFragments;
            mCompressedFragments = compressedFragments;
            mProgress = progress;
        }

        internal static UploadCompresor Build(
            RepositoryInfo repInfo,
            bool bIsEncryptionNeeded,
            FragmentQueue hashedFragments,
            FragmentQueue compressedFragments,
            FileUploadProgress progress)
        {
            // The worker count comes from the client configuration, and the barrier is sized to
            // match it.
            int numCompressors = ClientConfig.Get().GetUploadCompressionSize();
            FileUploaderLogger.Log.InfoFormat("Using {0} upload compressors", numCompressors);

            // The encryptor is resolved once and shared by every worker.
            UploadCompresor uploadCompressor = new UploadCompresor(
                new RunningThreadsBarrier(numCompressors),
                GetEncryptor(repInfo.Server, bIsEncryptionNeeded),
                hashedFragments,
                compressedFragments,
                progress);

            for (int i = 0; i < numCompressors; i++)
                System.Threading.ThreadPool.QueueUserWorkItem(
                    uploadCompressor.FileCompressorThread);

            return uploadCompressor;
        }

        internal void WaitForFinish()
        {
            mCompressorsBarrier.WaitForThreadsFinish();
        }

        /// <summary>
        /// A null result means no encryption, and EncryptRevisionData then leaves the data
        /// untouched.
        /// </summary>
        static AesEncryptionService GetEncryptor(
            string server,
            bool bIsEncryptionNeeded)
        {
            return ClientEncryptionServiceProvider.GetEncryptionService(
                server, bIsEncryptionNeeded, CmConnection.Get().GetBuildPlasticServer());
        }

        void FileCompressorThread(object state)
        {
            UploadFragment fragment = null;

            try
            {
                while ((fragment = mHashedFragments.Dequeue()) != null)
                {
                    // A cancelled fragment is never enqueued, so its buffer goes back to the pool
                    // here before the worker stops.
                    if (mProgress.IsCancelled())
                    {
                        if (fragment != null)
                        {
                            FlexibleBufferPool.Shared.ReturnBuffer(fragment.DataInfo.Data);

                            fragment.DataInfo.Data = null;
                        }

                        break;
                    }

                    int iStartTime = Environment.TickCount;

                    // Compression runs first, so the encryption flag is later combined with
                    // whatever compression type survives.
                    CompressRevisionData(fragment.DataInfo);

                    StatTimer.UpdateTimer(
                        StatTimer.KnownTimers.timerCompress, iStartTime);

                    EncryptRevisionData(fragment.DataInfo, mEncryptor);

                    mCompressedFragments.Enqueue(fragment);
                }
            }
            catch (Exception ex)
            {
                // This frees the buffer of the fragment last dequeued. Recording the error then
                // disables every pipeline queue.
                if (fragment != null)
                {
                    FlexibleBufferPool.Shared.ReturnBuffer(fragment.DataInfo.Data);

                    fragment.DataInfo.Data = null;
                }

                FileUploaderLogger.Log.ErrorFormat(
                    "Error compressing segments: {0}. {1}", ex.Message, ex.StackTrace);

                mProgress.SetError(ex);
            }
            finally
            {
                // This runs on every exit path, so the barrier count reaches the number of
                // compressors.
                mCompressorsBarrier.AddFinishedThread();

                CmCallContext.Current.Clean();
            }
        }

        /// <summary>
        /// The buffer and length are passed by ref through local copies. When compression fails,
        /// the type becomes None so the data is marked as uncompressed. Either way, the resulting
        /// buffer and length are written back.
        /// </summary>
        static void CompressRevisionData(ObjectDataInfoWithSize data)
        {
            byte[] compressedData = data.Data;
            int compressedDataLength = data.Length;

            if (!Compression.TryCompressUsingBufferPool(
                data.CompressionType,
                ref compressedData,
                ref compressedDataLength,
                FlexibleBufferPool.Shared))
            {
                data.CompressionType = EnumCompressionType.None;
            }

            data.Data = compressedData;
            data.Length = compressedDataLength;
        }

        static void EncryptRevisionData(ObjectDataInfoWithSize data, AesEncryptionService encryptor)
        {
            if (encryptor == null)
                return;

            byte[] encryptedData = data.Data;
            int encryptedDataLength = data.Length;

            EncryptData.EncryptUsingBufferPool(
                ref encryptedData,
                ref encryptedDataLength,
                encryptor,
                FlexibleBufferPool.Shared);

            // The encryption type is OR-ed into the compression type, so one field carries both
            // transforms.
            data.CompressionType = (EnumCompressionType)
                ((short)data.CompressionType | (short)encryptor.EncryptionType);

            data.Data = encryptedData;
            data.Length = encryptedDataLength;
        }

        FragmentQueue mHashedFragments;
        FragmentQueue mCompressedFragments;
        RunningThreadsBarrier mCompressorsBarrier;
        AesEncryptionService mEncryptor;
        FileUploadProgress mProgress;
    }
}
