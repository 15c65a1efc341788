/*
 * Drops the cached readers for a workspace: the change tracker's journal reader and the watcher
 * readers cache entry. Shutdown closes the tracker cache and clears all watcher readers at once.
 */
using Codice.Client.Common.FsNodeReaders.ChangeTrackerService;
using Codice.CM.Common;

namespace Codice.Client.Common.FsNodeReaders
{
    public static class WorkspaceFsNodeReaderCachesCleaner
    {
        public static void CleanWorkspaceFsNodeReader(WorkspaceInfo wkInfo)
        {
            WorkspaceChangeTrackerCache.RemoveJournalReader(wkInfo);

            WorkspaceWatcherFsNodeReadersCache.Get().
                CleanWorkspaceFsNodeReader(wkInfo);
        }

        public static void Shutdown()
        {
            WorkspaceChangeTrackerCache.Close();

            WorkspaceWatcherFsNodeReadersCache.Get().Clear();
        }
    }
}
