/*
 * Holds an exclusive lock on a file by keeping a write stream open with no sharing and a
 * byte-range lock over the whole file. Lock reports success or failure as a boolean and does not
 * throw. Unlock releases the range, closes the stream and deletes the file. An instance holds at
 * most one stream at a time.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    public class FileLock
    {
        public FileLock(string lockPath)
        {
            mLockPath = lockPath;
        }

        public bool Lock()
        {
            // This instance already holds the lock, so a second Lock call fails instead of
            // reopening the file.
            if (mLockFile != null)
                return false;

            try
            {
                mLockFile = new FileStream(
                    mLockPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);

                mLockFile.Lock(0, Int64.MaxValue);
            }
            catch
            {
                // If the stream opened but the range lock failed, the stream is closed and cleared,
                // so later Lock calls on this instance can try again.
                if (mLockFile != null)
                {
                    mLockFile.Close();
                    mLockFile = null;
                }
                return false;
            }

            return true;
        }

        public void Unlock()
        {
            // Unlock without a prior successful Lock throws, whereas Lock reports failure through
            // its return value.
            if (mLockFile == null)
                throw new Exception(string.Format("File '{0}' was not locked", mLockPath));

            mLockFile.Unlock(0, Int64.MaxValue);
            mLockFile.Close();
            mLockFile = null;
            File.Delete(mLockPath);
        }

        readonly string mLockPath;
        volatile FileStream mLockFile = null;

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceLock");
    }
}
