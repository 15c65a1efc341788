/*
 * Describes one file to restore, adding the item's filesystem protection to the base download
 * info, which receives true and whether the output file already exists at construction time.
 */
using System.IO;

using Codice.Client.BaseCommands.Download;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge.Restorer.Download
{
    public class MissingDownloadFileInfo : DownloadFileInfo
    {
        internal int FSProtection;

        internal MissingDownloadFileInfo(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string outputfile,
            int itemFsProtection)
            : base(repSpec, revInfo, true, outputfile, File.Exists(outputfile))
        {
            FSProtection = itemFsProtection;
        }
    }
}
