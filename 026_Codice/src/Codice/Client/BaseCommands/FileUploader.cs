/*
 * Callers queue work with UploadFile or UploadObjectDataInfo and then call Flush. Flush shuts the
 * stages down from first to last and either throws the recorded failure or returns the hashes.
 * Every stage shares one FileUploadProgress, which is also what Cancel acts on.
 * UploadedFilesHashes is filled as work is queued and is handed to the hasher. Because of this,
 * the hash order follows the order of the calls rather than the order in which threads finish.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Upload;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Uploads revision data through the upload stages: files are read in fragments, hashed,
    /// compressed and sent, each stage on its own threads with a queue between stages. Flush
    /// closes each queue once the stage before it has finished, waits for the upload and returns
    /// the hashes of the uploaded files in the order they were queued.
    /// </summary>
    internal class FileUploader
    {
        internal static FileUploader BuildBasicUploader(RepositoryInfo repInfo)
        {
            return new FileUploader(repInfo, CompressionFilter.BuildFromUserConfiguration(), null);
        }

        internal static FileUploader BuildImportUploader(
            RepositoryInfo repInfo, CompressionFilter compressionFilter)
        {
            return new FileUploader(repInfo, compressionFilter, null);
        }

        internal FileUploader(
            RepositoryInfo repInfo,
            CompressionFilter compressionFilter,
            ICancellableOperation cancel)
        {
            // Each queue between stages can hold four maximum-size fragments before Enqueue waits,
            // which bounds the memory held between stages. With a fragment limit of N bytes, each
            // queue holds at most 4N bytes.
            long maxQueuedSize = QUEUED_FRAGMENTS * BaseServices.MAX_FRAGMET_SIZE;

            mReadFragments = new FragmentQueue("ReadFragments", maxQueuedSize);
            mHashedFragments = new FragmentQueue("HashedFragments", maxQueuedSize);
            mCompressedFragments = new FragmentQueue("CompressedFragments", maxQueuedSize);

            // This one progress object is passed to every stage. Cancel and Flush's failure check
            // both go through it.
            mProgress = new FileUploadProgress(
                mPendingToReadFiles, mReadFragments, mHashedFragments, mCompressedFragments,
                cancel);

            // The reader's thread count comes from the client configuration when the uploader is
            // built.
            mReader = UploadFileReader.Build(
                ClientConfig.Get().GetUploadReadPoolSize(), compressionFilter,
                mPendingToReadFiles, mReadFragments, mHashedFragments, mProgress);

            mHasher = UploadHasher.Build(
                mUploadedFilesHashes, mReadFragments, mHashedFragments, mProgress);

            // Whether to encrypt is decided once, from the server, when the uploader is built.
            mCompressor = UploadCompresor.Build(
                repInfo, IsEncryptionNeeded(repInfo.Server),
                mHashedFragments, mCompressedFragments, mProgress);

            // The current call context is captured here, at construction, not when Flush runs.
            mUploader = StandardUploader.BuildStandardUploader(
                repInfo, mCompressedFragments, mProgress, CmCallContext.Current.Get());
        }

        /// <summary>
        /// The last stage, exposed so callers can reach the uploader directly.
        /// </summary>
        internal IDataUploader DataUploader
        {
            get { return mUploader; }
        }

        /// <summary>
        /// The revision id is registered before the file is queued, so the order returned by Flush
        /// follows the order of these calls.
        /// </summary>
        internal void UploadFile(
            RepositoryInfo repInfo,
            string path,
            long size,
            long newRevId,
            EnumRevisionType revType,
            bool bCalculateHash)
        {
            mUploadedFilesHashes.AddFileToUpload(newRevId);

            mPendingToReadFiles.Enqueue(
                new UploadFileInfo(path, size, newRevId, revType, bCalculateHash));
        }

        /// <summary>
        /// In-memory data skips the reading stage and is placed on the read queue directly. For a
        /// file sent as segments 0, 1 and 2, only the call with segment 0 registers its revision
        /// id.
        /// </summary>
        internal void UploadObjectDataInfo(
            long newRevId,
            ObjectDataInfoWithSize dataInfo,
            ulong segment,
            HashProvider hashProvider,
            long totalFileSize)
        {
            if (segment == 0)
                mUploadedFilesHashes.AddFileToUpload(newRevId);

            UploadFileReader.EnqueueFragment(
                new UploadFragment(
                    newRevId, null, totalFileSize, dataInfo, hashProvider, segment),
                mReadFragments,
                mHashedFragments);
        }

        /// <summary>
        /// Each queue is closed only after the threads feeding it have stopped. Since Dequeue ends
        /// once a finished queue is drained, closing a queue earlier could end its consumer while
        /// fragments were still coming.
        /// </summary>
        internal List<string> Flush()
        {
            mPendingToReadFiles.SetFinished();
            mReader.WaitForThreadsFinish();

            mReadFragments.SetFinished();
            mHasher.WaitForThreadsFinish();

            mHashedFragments.SetFinished();
            mCompressor.WaitForFinish();

            mCompressedFragments.SetFinished();
            mUploader.WaitForFinish();

            // A recorded failure is thrown only after every stage has been waited on, so no stage
            // is left running when Flush throws.
            if (mProgress.HasFailed())
                throw mProgress.GetException();

            return mUploadedFilesHashes.GetOrderedHashes();
        }

        internal void Cancel()
        {
            mProgress.Cancel();
        }

        /// <summary>
        /// A server without a cloud organization region never needs encryption. For one with a
        /// region, its IsEncrypted flag decides.
        /// </summary>
        static bool IsEncryptionNeeded(string server)
        {
            PlasticPipe.Client.CloudOrganizationRegion cloudOrgRegion;
            return CmConnection.Get().TryGetCloudOrganizationRegion(server, out cloudOrgRegion) ?
                cloudOrgRegion.IsEncrypted : false;
        }

        const int QUEUED_FRAGMENTS = 4;

        /// <summary>
        /// UploadFile feeds this queue, the reader consumes it, and Flush closes it first.
        /// </summary>
        readonly UploadReaderQueue mPendingToReadFiles = new UploadReaderQueue();
        readonly FragmentQueue mReadFragments;
        readonly FragmentQueue mHashedFragments;
        readonly FragmentQueue mCompressedFragments;
        /// <summary>
        /// Filled by both queuing methods and by the hasher; Flush returns its ordered hashes last.
        /// </summary>
        readonly UploadedFilesHashes mUploadedFilesHashes = new UploadedFilesHashes();
        readonly FileUploadProgress mProgress;
        readonly UploadFileReader mReader;
        readonly UploadHasher mHasher;
        readonly UploadCompresor mCompressor;
        readonly IDataUploader mUploader;
    }
}
