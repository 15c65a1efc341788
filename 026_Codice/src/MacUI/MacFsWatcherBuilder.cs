using Codice.Client.Common.FsNodeReaders;

namespace MacUI
{
    public class MacFsWatcherBuilder : WorkspaceWatcherFsNodeReadersCache.IMacFsWatcherBuilder
    {
        /// <summary>
        /// An interval of 1 ms gives almost no batching latency.
        /// </summary>
        WatcherFsNodeReader.IFsWatcher WorkspaceWatcherFsNodeReadersCache.IMacFsWatcherBuilder.Build(
            string wkPath, string wkConfigDir)
        {
            // ignoredDirPath must be wkConfigDir because server.conf has
            // changed events continuously.
            return new FsEventsWatcher(
                wkPath, wkConfigDir, 1);
        }
    }
}
