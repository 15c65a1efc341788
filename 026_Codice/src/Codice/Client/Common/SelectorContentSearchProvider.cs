/*
 * Searches a tree of nodes depth-first for names that match a pattern and reports each match to
 * the notifier with its slash-separated path and parent path. Only directory nodes are descended
 * into, and a matching directory is both reported and searched. Cancellation is checked between
 * steps, so a stop request ends the walk promptly.
 */
using System.Collections;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands;
using Codice.Client.Common;

using TreeNode = Codice.CM.Common.Tree.TreeNode;

namespace Codice.Client.Common
{
    public class SelectorContentSearchProvider : ISearchProvider
    {
        public SelectorContentSearchProvider(
            TreeContent selectorContent)
        {
            mTreeContent = selectorContent;
        }

        public void StartSearch(
            string searchPattern, ISearchNotifier searchNotifier)
        {
            // Starts from an empty path, so top-level nodes get paths such as "/src".
            SearchRecurse(
                string.Empty, mTreeContent.Tree, searchPattern, searchNotifier);
        }

        void SearchRecurse(
            string path,
            TreeNode node,
            string searchPattern,
            ISearchNotifier searchNotifier)
        {
            if (searchNotifier.IsCancelled())
                return;

            IEnumerable children = node.Children;

            if (searchNotifier.IsCancelled())
                return;

            if (children == null)
                return;

            foreach (TreeNode child in children)
            {
                if (IsMatch(child, searchPattern))
                {
                    if (searchNotifier.IsCancelled())
                        return;

                    NotifySearchResult(path, child, searchNotifier);
                }

                if (searchNotifier.IsCancelled())
                    return;

                // A node without RevInfo is not treated as a directory, so its children are never
                // visited.
                if (IsDirectory(child))
                {
                    SearchRecurse(
                        path + ('/') + child.Name,
                        child, searchPattern, searchNotifier);
                }
            }
        }

        bool IsDirectory(TreeNode child)
        {
            if (child == null)
                return false;

            if (child.RevInfo == null)
                return false;

            return child.RevInfo.Type == EnumRevisionType.enDirectory;
        }

        void NotifySearchResult(
            string path, TreeNode child, ISearchNotifier searchNotifier)
        {
            // E.g. with path "/src" and child "a.cs", the full path is "/src/a.cs" and the parent
            // is "/src". Top-level matches get an empty parent.
            string strFullPath = path + ('/') + child.Name;

            string strParent = path;

            SearchResult result = new PathSearchResult(
                child.Name,
                new string[] { strParent },
                strFullPath,
                IsDirectory(child));
            searchNotifier.NotifySearchResult(result);
        }

        bool IsMatch(TreeNode child, string searchPattern)
        {
            return SearchPathUtils.IsMatch(child.Name, searchPattern);
        }

        TreeContent mTreeContent;
    }
}
