/*
 * Plugs file handling into DiskMovedSearcher. A removed change is a candidate only when it is not
 * a directory and has workspace local info. The exact content matcher and then the binary name
 * matcher come back in that order, as a fresh array on every call.
 */
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Local moves of files: same content first, then a binary file of the same name.
    /// </summary>
    public class DiskFileMovedSearcher : DiskMovedSearcher
    {
        public DiskFileMovedSearcher(
            MovedMatchingOptions matchingOptions, IChangesContentDownloader downloader)
        {
            mMatchingOptions = matchingOptions;
            mDownloader = downloader;
        }

        internal override ChangesMatcher[] GetMatchers()
        {
            return new ChangesMatcher[]
            {
                new FileChangesExactMatcher(),
                new BinaryFileChangesNameMatcher()
            };
        }

        protected override bool IsSearchedKind(ChangeInfo removed)
        {
            return !removed.IsDirectory && removed.WkLocalInfo != null;
        }

        readonly MovedMatchingOptions mMatchingOptions;
        readonly IChangesContentDownloader mDownloader;
    }
}
