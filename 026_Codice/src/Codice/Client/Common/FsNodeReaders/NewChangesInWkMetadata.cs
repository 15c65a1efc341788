using System;
using System.IO;

using Codice.CM.Common;

namespace Codice.Client.Common.FsNodeReaders
{
    /// <summary>
    /// This class is required since:
    /// - Windows: It is a wrapper of journals (file timestamps) to detect if there were changes within the wk.
    /// - Linux and Mac: Filesystem watcher (inotify/fswatcher) was not designed to read the underlying file
    /// properties (only creation, deletion or moves) and therefore we need this kind of structure.
    /// - In the three cases the  metadata object will store the last timestamp to check 
    /// if there were actual changes within the wk since the last check.
    /// </summary>
    public class NewChangesInWkMetadata
    {
        NewChangesInWkMetadata(
            string wkTreePath,
            string chgTreePath,
            string mergesTreePath)
        {
            mWkTreePath = wkTreePath;
            mChgTreePath = chgTreePath;
            mMergesPath = mergesTreePath;
        }

        public static NewChangesInWkMetadata Build(WorkspaceInfo wkInfo)
        {
            string wkConfigDir = Path.Combine(
                wkInfo.ClientPath, ClientConfig.Get().GetWkConfigDir());

            string wkTreePath = Path.Combine(wkConfigDir, "plastic.wktree");
            string chgTreePath = Path.Combine(wkConfigDir, "plastic.changes");
            string mergesTreePath = Path.Combine(wkConfigDir, "plastic.merges");

            // Stamps are taken when the object is built, so the first Detect reports only changes
            // made after that.
            return new NewChangesInWkMetadata(
                wkTreePath, chgTreePath, mergesTreePath)
                {
                    mWkTreeFileStamp = new FileStamp(wkTreePath),
                    mChgTreeFileStamp = new FileStamp(chgTreePath),
                    mMergesFileStamp = new FileStamp(mergesTreePath)
                };
        }

        /// <summary>
        /// Returns true if any of the three metadata files changed since the last call, then stores
        /// the new stamps, so each change is reported only once.
        /// </summary>
        internal bool Detect()
        {
            // Files are stamped outside the lock to keep disk access out of it; only the compare
            // and swap is locked.
            FileStamp lastWkTreeFileStamp = new FileStamp(mWkTreePath);
            FileStamp lastChgTreeFileStamp = new FileStamp(mChgTreePath);
            FileStamp lastMergesFileStamp = new FileStamp(mMergesPath);

            bool bNewChanges;

            lock (mSyncLock)
            {
                bNewChanges = !lastWkTreeFileStamp.Equals(mWkTreeFileStamp) ||
                    !mChgTreeFileStamp.Equals(lastChgTreeFileStamp) ||
                    !mMergesFileStamp.Equals(lastMergesFileStamp);

                mWkTreeFileStamp = lastWkTreeFileStamp;
                mChgTreeFileStamp = lastChgTreeFileStamp;
                mMergesFileStamp = lastMergesFileStamp;

                return bNewChanges;
            }
        }

        readonly string mWkTreePath;
        readonly string mChgTreePath;
        readonly string mMergesPath;

        FileStamp mWkTreeFileStamp;
        FileStamp mChgTreeFileStamp;
        FileStamp mMergesFileStamp;

        object mSyncLock = new object();
    }
}
