/*
 * Keeps the file-system reader that a workspace tree explorer reads through, shared across threads
 * under a lock. RefreshFsReader builds a new reader and stores it. The new reader is backed by the
 * workspace watcher's cached node reader when the watcher is used, or by a plain cached node
 * reader otherwise. GetFsReader returns the last stored reader, or a new default reader before any
 * refresh, without storing that default.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.CM.Common;


namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public class TreeExplorerFsReader
    {
        readonly WorkspaceInfo mWkInfo;

        Codice.Client.Common.FsReader mFsReader;
        readonly object mSyncLock = new object();

        public TreeExplorerFsReader(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public Codice.Client.Common.FsReader GetFsReader()
        {
            Codice.Client.Common.FsReader fsReader;

            // The lock guards only the read and the write of the field; readers are built outside
            // it.
            lock (mSyncLock)
            {
                fsReader = mFsReader;
            }

            if (fsReader == null)
                return new Codice.Client.Common.FsReader();

            return fsReader;
        }

        public Codice.Client.Common.FsReader RefreshFsReader()
        {
            // The watcher-backed node reader comes from a shared cache keyed by the workspace,
            // while the fallback is a new reader on every refresh.
            Codice.Client.Common.FsReader.IFsNodeReader fsNodeReaderCached = IsWatcherEnabled(mWkInfo) ?
                WorkspaceWatcherFsNodeReadersCache.Get().GetWorkspaceWatcherFsReader(
                    mWkInfo,
                    new BuildWorkspacekIsRelevantNewChange()) :
                new CachedFsNodeReader();

            Codice.Client.Common.FsReader fsReader = new Codice.Client.Common.FsReader(fsNodeReaderCached);

            lock (mSyncLock)
            {
                mFsReader = fsReader;
            }

            return fsReader;
        }

        static bool IsWatcherEnabled(WorkspaceInfo wkInfo)
        {
            // Whenever the USN journal is allowed, the watcher is not used and the plain cached
            // node reader is chosen instead.
            if (Codice.Client.Common.FsNodeReaders.ChangeTrackerService.WorkspaceChangeTrackerCache.IsUsnJournalAllowed())
                return false;

            return WorkspaceWatcherFsNodeReadersCache.Get().IsWatcherEnabled(wkInfo);
        }
    }
}
