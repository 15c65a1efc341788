/*
 * Searches a workspace's configuration tree for nodes whose name or path matches a pattern and
 * reports each hit to a notifier. StartSearch builds a case-insensitive matcher, then
 * SearchRecurse walks the tree depth first, testing each child before descending into it and
 * checking for cancellation between steps. A subclass can supply a different root or children
 * through the virtual GetRoot and GetChildren; ConfigurationTreeNodeSearcher searches a tree
 * handed to it instead of loading the local one.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Trees;
using Codice.CM.Common;
using Codice.Utils;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    public class LocalConfigurationTreeNodeSearcher : ISearchProvider
    {
        public LocalConfigurationTreeNodeSearcher(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                throw new ArgumentNullException("wkInfo");

            mWkInfo = wkInfo;
        }

        public void StartSearch(string searchPattern, ISearchNotifier searchNotifier)
        {
            ConfigurationTreeNode root = GetRoot();

            // The matcher is stored on the instance and replaced on each call, so IsMatch reads
            // the pattern of the most recent search.
            mMatcher = new CaseInsensitiveRegExpMatcher(searchPattern);

            SearchRecurse(mWkInfo.ClientPath, root, searchNotifier);
        }

        protected virtual ConfigurationTreeNode GetRoot()
        {
            return LocalConfigurationTreeLoader.GetLocalTree(mWkInfo);
        }

        /// <summary>
        /// The path argument is unused here but lets an override look up children by disk location.
        /// </summary>
        protected virtual List<ConfigurationTreeNode> GetChildren(
            string path,
            ConfigurationTreeNode node)
        {
            return node.Children;
        }

        void SearchRecurse(
            string path,
            ConfigurationTreeNode node,
            ISearchNotifier searchNotifier)
        {
            if (searchNotifier.IsCancelled())
                return;

            if (node == null)
                return;

            List<ConfigurationTreeNode> children = GetChildren(path, node);
            if (children == null)
                return;

            foreach (ConfigurationTreeNode child in children)
            {
                if (searchNotifier.IsCancelled())
                    return;

                string itemPath = Path.Combine(path, child.Name);

                if (IsMatch(itemPath, child.Name))
                {
                    if (searchNotifier.IsCancelled())
                        return;

                    NotifySearchResult(path, child, searchNotifier);
                }

                if (searchNotifier.IsCancelled())
                    return;

                // A child is tested for a match before its own children are visited, so a matching
                // directory is reported ahead of any matches inside it.
                if (IsDirectory(child))
                {
                    SearchRecurse(itemPath, child, searchNotifier);
                }
            }
        }

        static bool IsDirectory(ConfigurationTreeNode node)
        {
            return node.IsDirectory;
        }

        void NotifySearchResult(
            string path,
            ConfigurationTreeNode node,
            ISearchNotifier searchNotifier)
        {
            string clientPath = mWkInfo.ClientPath;
            string parentRelativePath = WorkspacePath.
                GetWorkspaceRelativePath(clientPath, path);

            // Parameters carry the parent's workspace-relative path and the workspace root; the
            // item's full path goes into the tag slot through PathSearchResult.
            ConfigurationTreeSearchResult searchResult = 
                new ConfigurationTreeSearchResult(
                    node.Name,
                    new string[] { parentRelativePath, clientPath },
                    Path.Combine(path, node.Name),
                    IsDirectory(node),
                    node);

            // These icon flags are what SelectedSearchResultsInfo later reads to decide whether a
            // result is changed.
            searchResult.IconImageFlags = ItemIcon.GetFlagsFromPath(
                searchResult.Node,
                searchResult.FullPath);

            searchNotifier.NotifySearchResult(searchResult);
        }

        bool IsMatch(string fullPath, string name)
        {
            // A pattern containing the platform directory separator is matched against a path:
            // with a drive prefix such as C:\src it is tried on the full path, otherwise on the
            // workspace-relative path; any other pattern is matched against the name alone.
            if (IsPathMatch(mMatcher.Pattern))
            {
                if (IsFullPathMatch(mMatcher.Pattern))
                    return mMatcher.Matches(fullPath);

                return mMatcher.Matches(GetWorkspaceRelativePath(fullPath));
            }

            return mMatcher.Matches(name);
        }

        bool IsFullPathMatch(string match)
        {
            // A second character of ':' in a pattern longer than two characters marks a
            // drive-qualified absolute path.
            return match.Length > 2 && match[1] == ':';
        }

        bool IsPathMatch(string match)
        {
            return match.Contains(Path.DirectorySeparatorChar.ToString());
        }

        string GetWorkspaceRelativePath(string fullPath)
        {
            return WorkspacePath.GetWorkspaceRelativePath(mWkInfo.ClientPath, fullPath);
        }

        protected WorkspaceInfo mWkInfo;

        CaseInsensitiveRegExpMatcher mMatcher;
    }

    internal class ConfigurationTreeNodeSearcher : LocalConfigurationTreeNodeSearcher
    {
        public ConfigurationTreeNodeSearcher(
            WorkspaceInfo wkInfo, ConfigurationTreeNode root) :
            base (wkInfo)
        {
            mRoot = root;
        }

        protected override ConfigurationTreeNode GetRoot()
        {
            return mRoot;
        }

        ConfigurationTreeNode mRoot;
    }
}
