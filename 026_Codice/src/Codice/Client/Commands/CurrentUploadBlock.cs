/*
 * Value type describing upload progress for one block. For multi-threaded uploads BlockNumber
 * holds the sentinel -5 and FileCount is reused for the thread count.
 */
namespace Codice.Client.Commands
{
    public struct CurrentUploadBlock
    {
        public int UploadedSize;
        public int BlockSize;

        public string Path;
        public long FileSize;
        public int FileCount;

        public int BlockNumber;

        public void SetMultiThreadUploadInfo(int numThreads)
        {
            BlockNumber = BLOCK_NUMBER_FOR_MULTITHREAD_UPLOAD;
            FileCount = numThreads;
        }

        public bool IsMultiThreadUpload()
        {
            return BlockNumber == BLOCK_NUMBER_FOR_MULTITHREAD_UPLOAD;
        }

        /// <summary>
        /// Returns FileCount only in multi-thread mode and 1 otherwise; after
        /// SetMultiThreadUploadInfo(4) it returns 4.
        /// </summary>
        public int GetMultiThreadUploadThreads()
        {
            return BlockNumber == BLOCK_NUMBER_FOR_MULTITHREAD_UPLOAD ? FileCount : 1;
        }

        const int BLOCK_NUMBER_FOR_MULTITHREAD_UPLOAD = -5;
    }
}
