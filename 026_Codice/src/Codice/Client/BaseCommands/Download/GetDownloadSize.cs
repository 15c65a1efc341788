/*
 * Totals the revision sizes of the given files in bytes; an empty array gives 0, and repeated
 * revisions count each time.
 */
namespace Codice.Client.BaseCommands.Download
{
    internal static class GetDownloadSize
    {
        internal static long FromFiles(DownloadFileInfo[] infos)
        {
            long size = 0;
            foreach (DownloadFileInfo fileInfo in infos)
                size += fileInfo.RevInfo.Size;

            return size;
        }
    }
}
