using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.BaseCommands.Merge
{
    internal static class BuildMergeDownloader
    {
        /// <summary>
        /// Returns a new instance of a "static" or "dynamic" <see cref="IMergeDownloader"/> depending
        /// on whether a workspace is dynamic or not.
        /// </summary>
        internal static IMergeDownloader ForWorkspace(
            WorkspaceInfo wkInfo,
            ReadOnlySetter readOnlySetter,
            UpdateProgress progress)
        {
            // Dynamic workspaces get a wrapper that skips server downloads for stored revisions;
            // every other workspace downloads each contributor through the plain downloader.
            return IsDynamicWorkspace.Check(wkInfo) ?
                new DynamicMergeDownloader(readOnlySetter, progress) :
                new MergeDownloader(readOnlySetter, progress);
        }
    }
}
