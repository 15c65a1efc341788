/*
 * Tracks upload progress that several threads share, and every member takes the same lock so the
 * totals and the current uploader stay consistent with each other. The transferred size is the
 * bytes of finished repositories plus what the current uploader has sent so far. When a repository
 * finishes, its size moves into the completed count and the current uploader is dropped.
 */
using Codice.Client.BaseCommands.Upload;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.CheckIn
{
    /// <summary>
    /// Progress of the data uploads of a checkin: the total to send, the bytes of the
    /// repositories already sent, and the uploader at work now.
    /// </summary>
    public class UploadInfo
    {
        public long TotalSize
        {
            get { lock (mLock) return mTotalSize; }
        }

        public void AddTotalSize(long size)
        {
            lock (mLock)
                mTotalSize += size;
        }

        public long GetTransferredSize()
        {
            lock (mLock)
            {
                if (mCurrentUploader == null)
                    return mCompletedSize;

                return mCompletedSize + mCurrentUploader.GetUploadedSize();
            }
        }

        public CurrentUploadBlock GetCurrentUploadBlock()
        {
            lock (mLock)
            {
                if (mCurrentUploader == null)
                    return new CurrentUploadBlock();

                return mCurrentUploader.GetCurrentUploadBlock();
            }
        }

        public void CompleteRepositoryUploaded(long size)
        {
            lock (mLock)
            {
                mCompletedSize += size;
                // Clearing the uploader here keeps a finished repository's bytes from being
                // counted twice, once in mCompletedSize and again through GetUploadedSize.
                mCurrentUploader = null;
            }
        }

        internal void SetCurrentUploader(IDataUploader uploader)
        {
            lock (mLock)
                mCurrentUploader = uploader;
        }

        long mTotalSize;
        long mCompletedSize;
        IDataUploader mCurrentUploader;
        readonly object mLock = new object();
    }
}
