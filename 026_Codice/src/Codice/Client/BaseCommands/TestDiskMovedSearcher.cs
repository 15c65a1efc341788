/*
 * Wraps one moved-item searcher, picked once at construction, and passes ProcessMoved and
 * GetMatches straight to it.
 */
using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class TestDiskMovedSearcher
    {
        readonly DiskMovedSearcher mSearcherToTest;

        public TestDiskMovedSearcher(
            MovedMatchingOptions matchingOptions,
            IChangesContentDownloader downloader,
            ChangeTypes typesToSearch,
            bool bTestDirectoriesSearcher)
        {
            // The flag selects directory matching, which uses typesToSearch but not the
            // downloader. Otherwise file matching takes the downloader and typesToSearch goes
            // unused.
            if (bTestDirectoriesSearcher)
            {
                mSearcherToTest = new DiskDirectoryMovedSearcher(
                    matchingOptions, typesToSearch, true);
                return;
            }
            mSearcherToTest = new DiskFileMovedSearcher(
                matchingOptions, downloader);
        }

        public void ProcessMoved(IList<ChangeInfo> changes)
        {
            mSearcherToTest.ProcessMoved(changes);
        }

        public List<ChangeInfo> GetMatches(IList<ChangeInfo> changes)
        {
            return mSearcherToTest.GetMatches(changes);
        }
    }
}
