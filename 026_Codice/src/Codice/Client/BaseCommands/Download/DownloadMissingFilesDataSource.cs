/*
 * Holds the download entries that will be fetched from one source repository, identified by its
 * spec; the caller fills the list after construction.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Download
{
    public class DownloadMissingFilesDataSource
    {
        internal readonly RepositorySpec RepSpec;
        internal readonly List<DownloadFileInfo> Files = new List<DownloadFileInfo>();

        internal DownloadMissingFilesDataSource(RepositorySpec repSpec)
        {
            RepSpec = repSpec;
        }
    }
}
