/*
 * Keeps one WorkspaceChangeTracker per workspace client path, built on first request and shared by
 * later callers. Every dictionary access happens under one static lock. Getting, removing and
 * clearing do nothing, and getting returns null, unless IsUsnJournalAllowed passes. That requires
 * Windows, an initialized client config and the change tracker service enabled in it.
 */
using System.Collections.Generic;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.Common.FsNodeReaders.ChangeTrackerService
{
    public static class WorkspaceChangeTrackerCache
    {
        public static WorkspaceChangeTracker GetJournalReader(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return null;

            if (!IsUsnJournalAllowed())
                return null;

            lock (mSyncLock)
            {
                WorkspaceChangeTracker result;
                // A stored null counts as missing and is rebuilt below.
                if (mJournalReaders.TryGetValue(wkInfo.ClientPath, out result))
                {
                    if (result != null)
                        return result;
                }

                // The tracker is built while the lock is held, so concurrent requests for one path
                // receive the same instance.
                result = WorkspaceChangeTracker.Build(
                    wkInfo.ClientPath, DefaultFsNodeReader.GetDefaultReader());
                mJournalReaders[wkInfo.ClientPath] = result;

                return result;
            }
        }

        internal static void Close()
        {
            if (!IsUsnJournalAllowed())
                return;

            lock (mSyncLock)
            {
                // Drops every cached tracker, and later requests build new ones.
                mJournalReaders.Clear();
            }
        }

        public static void RemoveJournalReader(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null) return;

            if (!IsUsnJournalAllowed())
                return;

            lock (mSyncLock)
            {
                mJournalReaders.Remove(wkInfo.ClientPath);
            }
        }

        public static bool IsUsnJournalAllowed()
        {
            if (!PlatformIdentifier.IsWindows())
                return false;

            if (!ClientConfig.Get().IsInitialized())
                return false;

            if (!ClientConfig.Get().UseChangeTrackerService())
                return false;

            return true;
        }

        static object mSyncLock = new object();
        /// <summary>
        /// Keys use the platform path comparer, so paths that this comparer treats as equal share
        /// one tracker.
        /// </summary>
        static Dictionary<string, WorkspaceChangeTracker> mJournalReaders =
            new Dictionary<string, WorkspaceChangeTracker>(PathHelper.GetPathComparer());
    }
}
