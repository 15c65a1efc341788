/*
 * Plugs directory handling into DiskMovedSearcher. Only removed changes that are directories are
 * candidates. They are matched by a single empty-directory matcher, and when empty directories
 * were not requested an empty matcher array is returned, so the searcher then has nothing to match
 * with. A fresh matcher is built on every call.
 */
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Local moves of directories: an empty private directory of the same name.
    /// </summary>
    public class DiskDirectoryMovedSearcher : DiskMovedSearcher
    {
        public DiskDirectoryMovedSearcher(
            MovedMatchingOptions matchingOptions, ChangeTypes typesToSearch, bool bSearchEmptyDirs)
        {
            mMatchingOptions = matchingOptions;
            mTypesToSearch = typesToSearch;
            mbSearchEmptyDirs = bSearchEmptyDirs;
        }

        internal override ChangesMatcher[] GetMatchers()
        {
            if (!mbSearchEmptyDirs)
                return new ChangesMatcher[0];

            return new ChangesMatcher[] { new EmptyDirectoryChangesMatcher() };
        }

        protected override bool IsSearchedKind(ChangeInfo removed)
        {
            return removed.IsDirectory;
        }

        readonly MovedMatchingOptions mMatchingOptions;
        readonly ChangeTypes mTypesToSearch;
        readonly bool mbSearchEmptyDirs;
    }
}
