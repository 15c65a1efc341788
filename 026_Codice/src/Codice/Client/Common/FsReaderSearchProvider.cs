/*
 * Searches a workspace's files and directories by name, walking the tree depth-first from the
 * workspace root and reporting each match to a notifier as soon as it is found. StartSearch builds
 * the case-insensitive matcher into a field that the walk reads, so it must run before any
 * matching. The notifier's cancellation flag is checked before and after each directory listing
 * and around each report, so a cancelled search stops without sending further results.
 */
using System.IO;
using Codice.CM.Common;
using System.Collections.Generic;

using Codice.Utils;

namespace Codice.Client.Common
{
    public class FsReaderSearchProvider : ISearchProvider
    {
        public FsReaderSearchProvider(
            WorkspaceInfo wkInfo)
        {
            mWorkspaceInfo = wkInfo;
        }

        public void StartSearch(
            string searchPattern,
            ISearchNotifier searchNotifier)
        {
            mMatcher = new CaseInsensitiveRegExpMatcher(searchPattern);

            SearchRecurse(
                mWorkspaceInfo.ClientPath,
                searchNotifier);
        }

        void SearchRecurse(string path, ISearchNotifier searchNotifier)
        {
            if (searchNotifier.IsCancelled())
                return;

            IList<FsNode> children = mFsReader.GetNodes(path);
            if (searchNotifier.IsCancelled())
                return;

            // A null listing ends only this branch, and the caller goes on with the remaining
            // siblings.
            if (children == null)
                return;

            foreach (FsNode child in children)
            {
                if (IsMatch(child.Name))
                {
                    if (searchNotifier.IsCancelled())
                        return;

                    NotifySearchResult(path, child, searchNotifier);
                }

                if (searchNotifier.IsCancelled())
                    return;

                // Directories are descended into whether or not their own name matched.
                if (child.IsDir)
                {
                    SearchRecurse(Path.Combine(path, child.Name), searchNotifier);
                }
            }
        }

        void NotifySearchResult(
            string path,
            FsNode child,
            ISearchNotifier searchNotifier)
        {
            string fullPath = Path.Combine(path, child.Name);

            // The result holds the parent directory's workspace-relative path, not the child's
            // own.
            SearchResult searchResult = new PathSearchResult(
                child.Name,
                new string[]{ WorkspacePath.GetWorkspaceRelativePath(
                    mWorkspaceInfo.ClientPath, path) },
                fullPath,
                child.IsDir);

            searchNotifier.NotifySearchResult(searchResult);
        }

        bool IsMatch(string name)
        {
            return mMatcher.Matches(name);
        }

        WorkspaceInfo mWorkspaceInfo;
        CaseInsensitiveRegExpMatcher mMatcher;
        FsReader mFsReader = new FsReader();
    }
}
