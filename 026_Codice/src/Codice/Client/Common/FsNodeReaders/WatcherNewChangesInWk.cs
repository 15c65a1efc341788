/*
 * Reports whether a workspace changed since the previous check by combining a metadata detector
 * with the watcher's HasBeenChangesSince. Build starts watching before construction, so changes
 * from the first check window onward can be seen, and each check moves the window forward.
 */
using System;

namespace Codice.Client.Common.FsNodeReaders
{
    public class WatcherNewChangesInWk : INewChangesInWk
    {
        public static INewChangesInWk Build(
            IWatcherFsReader watcher,
            NewChangesInWkMetadata metadata)
        {
            watcher.StartWatching();

            return new WatcherNewChangesInWk(watcher, metadata);
        }

        bool INewChangesInWk.Detected()
        {
            // Both checks always run, so the metadata detector and the check-date update happen on
            // every call, even when the first already reports a change.
            bool bMetadataDetected = mMetadata.Detect();
            bool bWkContentChanged = IsWorkspaceContentChanged();

            return bMetadataDetected ? true : bWkContentChanged;
        }

        bool IsWorkspaceContentChanged()
        {
            DateTime lastCheck;

            // Reading and advancing the check date under one lock gives concurrent callers
            // consecutive, non-overlapping windows.
            lock (mSyncLock)
            {
                lastCheck = mLastCheckDate;
                mLastCheckDate = DateTime.UtcNow;

                return mWatcher.HasBeenChangesSince(lastCheck);
            }
        }

        WatcherNewChangesInWk(
            IWatcherFsReader watcher,
            NewChangesInWkMetadata metadata)
        {
            mWatcher = watcher;
            mLastCheckDate = DateTime.UtcNow;

            mMetadata = metadata;
        }

        readonly IWatcherFsReader mWatcher;
        readonly NewChangesInWkMetadata mMetadata;

        DateTime mLastCheckDate;
        readonly object mSyncLock = new object();
    }
}
