/*
 * Chooses how a workspace detects new changes, trying in order a Windows watcher for dynamic
 * workspaces, a Windows journal tracker, then a per-workspace cached watcher reader. Every path
 * pairs its source with metadata built from the workspace's tree, changes and merges file stamps.
 * The method returns null when no source applies, so callers must handle null.
 */
using System.IO;

using Codice.Client.Common.FsNodeReaders.ChangeTrackerService;
using Codice.Client.Common.FsNodeReaders.Watcher;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.Common.FsNodeReaders
{
    public static class NewChangesInWk
    {
        public static INewChangesInWk Build(
            WorkspaceInfo wkInfo,
            IBuildIsRelevantNewChange buildIsRelevantNewChange)
        {
            // Built first so that its stamps capture the files' state at this moment, which is the
            // baseline for later change checks.
            NewChangesInWkMetadata wkMetadata = NewChangesInWkMetadata.Build(wkInfo);

            bool isWindows = PlatformIdentifier.IsWindows();

            if (isWindows &&
                IsDynamicWorkspace.Check(wkInfo) &&
                ClientConfig.Get().IsWatcherEnabled())
            {
                return WatcherNewChangesInWk.Build(
                    new WatcherFsNodeReader(
                        wkInfo.ClientPath,
                        null,
                        new DotNetFsWatcher(
                            wkInfo.ClientPath,
                            Path.Combine(wkInfo.ClientPath, ClientConfig.Get().GetWkConfigDir())),
                        buildIsRelevantNewChange.Build(wkInfo)),
                    wkMetadata);
            }

            if (isWindows)
            {
                WorkspaceChangeTracker tracker =
                    WorkspaceChangeTrackerCache.GetJournalReader(wkInfo);

                if (tracker != null)
                {
                    IIsRelevantNewChange isRelevantNewChange = buildIsRelevantNewChange.Build(wkInfo);
                    // Only this branch enables the relevance filter before use; the watcher
                    // branches hand on the filter, or its builder, unchanged.
                    isRelevantNewChange.Enable();

                    return TrackerNewChangesInWk.Build(
                        tracker, wkMetadata, isRelevantNewChange);
                }
            }

            IWatcherFsReader watchersFsReader =
                WorkspaceWatcherFsNodeReadersCache.Get().
                    GetWorkspaceWatcherFsReader(wkInfo, buildIsRelevantNewChange);

            // Returning null rather than throwing leaves the caller to decide how to proceed
            // without change detection.
            if (watchersFsReader == null)
            {
                mLog.Debug("No watcher found to build a valid NewChangesInWk object.");
                return null;
            }

            return WatcherNewChangesInWk.Build(watchersFsReader, wkMetadata);
        }

        static readonly ILog mLog = LogManager.GetLogger("NewChangesInWk");
    }
}
