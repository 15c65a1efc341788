/*
 * Searches a workspace's shared cached tree for entries whose names match a case-insensitive
 * pattern. Each match is reported to the notifier while the tree's reader lock is held.
 * StartSearch gets the tree from WorkspaceTreeCache and stores the compiled pattern in mMatcher.
 * It then walks down from the client path node, building full paths with Path.Combine as it
 * descends. Cancellation is checked around every step, so a cancelled search stops between
 * children.
 */
using System.IO;

using Codice;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Client.Commands.WkTree;

namespace Codice.CM.WorkspaceServer.Tree
{
    public class WorkspaceTreeSearchProvider : ISearchProvider
    {
        public WorkspaceTreeSearchProvider(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                throw new System.ArgumentNullException("wkInfo");

            mWkInfo = wkInfo;
        }

        public void StartSearch(
            string searchPattern, ISearchNotifier searchNotifier)
        {
            // The workspace must have a non-empty client path, since GetWorkspaceTree returns null
            // for null or empty paths.
            WorkspaceTree tree = WorkspaceTreeCache.GetWorkspaceTree(mWkInfo);

            tree.AcquireReaderLock();

            try
            {
                WorkspaceTreeNode root = tree.UnsafeGetInternalNode(mWkInfo.ClientPath);

                // IsMatch reads this field, so it must be set before recursing; a second
                // concurrent search on the same provider would replace it.
                mMatcher = new CaseInsensitiveRegExpMatcher(searchPattern);

                SearchRecurse(
                    mWkInfo.ClientPath,
                    root,
                    searchNotifier);
            }
            finally
            {
                tree.ReleaseReaderLock();
            }
        }

        void SearchRecurse(
            string path,
            WorkspaceTreeNode node,
            ISearchNotifier searchNotifier)
        {
            if (searchNotifier.IsCancelled())
                return;

            if (!node.HasChildren)
                return;

            foreach (WorkspaceTreeNode child in node.Children)
            {
                if (searchNotifier.IsCancelled())
                    return;

                if (IsMatch(child.Name))
                {
                    if (searchNotifier.IsCancelled())
                        return;

                    NotifySearchResult(path, child, searchNotifier);
                }

                if (searchNotifier.IsCancelled())
                    return;

                // Xlink nodes count as directories, so the search descends into xlinked content.
                // Nodes without revision info are never descended into.
                if (IsDirectory(child))
                {
                    SearchRecurse(
                        Path.Combine(path, child.Name),
                        child,
                        searchNotifier);
                }
            }
        }

        bool IsDirectory(WorkspaceTreeNode node)
        {
            if (XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                return true;

            if (node.RevInfo == null)
                return false;

            return node.RevInfo.Type == EnumRevisionType.enDirectory;
        }

        void NotifySearchResult(
            string path,
            WorkspaceTreeNode node,
            ISearchNotifier searchNotifier)
        {
            string fullName = Path.Combine(path, node.Name);
            // The location list holds the parent folder relative to the workspace root. fullName
            // is the match's full path built from the client path.
            SearchResult result = new PathSearchResult(
                node.Name,
                new string[] { WorkspacePath.GetWorkspaceRelativePath(
                    mWkInfo.ClientPath, path) },
                fullName,
                IsDirectory(node));

            searchNotifier.NotifySearchResult(result);
        }

        bool IsMatch(string name)
        {
            return mMatcher.Matches(name);
        }

        readonly WorkspaceInfo mWkInfo;

        CaseInsensitiveRegExpMatcher mMatcher;
    }
}
