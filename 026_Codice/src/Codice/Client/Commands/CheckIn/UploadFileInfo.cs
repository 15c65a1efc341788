/*
 * Tracks one file upload. Path and size are fixed at construction, while transferred size and time
 * are read under mLock, so code updating the protected fields must take the same lock.
 */
namespace Codice.Client.Commands.CheckIn
{
    public class UploadFileInfo
    {
        public UploadFileInfo(string path, long size)
        {
            mPath = path;
            mSize = size;
        }

        public string Path { get { return mPath; } }
        public long Size { get { return mSize; } }

        public long TransferredSize
        {
            get { lock (mLock) return mTransferredSize; }
        }
        public long Time
        {
            get { lock (mLock) return mTime; }
        }

        protected string mPath;
        protected long mSize;

        protected int mInitTime;
        protected int mTime;

        protected long mTransferredSize = 0;

        protected object mLock = new object();
    }
}
