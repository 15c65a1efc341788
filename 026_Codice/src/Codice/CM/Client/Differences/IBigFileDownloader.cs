/*
 * Downloads the files named in a diff viewer's data, and answers for each entry whether its path
 * is included and how large its download is.
 */
using Codice.CM.Client.Differences.Graphic;

namespace Codice.CM.Client.Differences
{
    public interface IBigFileDownloader
    {
        void DownloadFiles(DiffViewerData data);
        bool ContainsPath(EntryData entry);
        bool TryGetDownloadSize(
            EntryData entry, out long size);
    }
}
