/*
 * Summarizes a list of selected search results into flags about their kind and status. Build
 * evaluates each flag over the whole list, and the helpers decide per result from its node,
 * revision info, copy or add state and icon flags; private nodes and results without a node or
 * revision info never count as checked out, checked in or changed.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common.GameUI;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    public class SelectedSearchResultsInfo
    {
        public int SelectedCount;
        public bool IsAnyPrivateSelected;
        public bool IsAnyDirectorySelected;
        public bool IsDirectoryEverySelected;
        public bool IsCheckedinEverySelected;
        public bool IsAnyCheckedoutSelected;
        public bool IsAnyChangedSelected;
        public bool IsCheckedoutEverySelected;

        public static SelectedSearchResultsInfo Build(List<ConfigurationTreeSearchResult> searchResults)
        {
            // On an empty list the All flags come out true and the Any flags false, with
            // SelectedCount 0.
            return new SelectedSearchResultsInfo()
            {
                SelectedCount = searchResults.Count,
                IsAnyDirectorySelected = searchResults.Any(
                    theResult => theResult.IsDirectory),
                IsDirectoryEverySelected = searchResults.All(
                    theResult => theResult.IsDirectory),
                IsAnyPrivateSelected = searchResults.Any(
                    theResult => theResult.Node is PrivateConfigurationTreeNode),
                IsAnyCheckedoutSelected = searchResults.Any(
                    theResult => IsCheckedOut(theResult)),
                IsCheckedoutEverySelected = searchResults.All(
                    theResult => IsCheckedOut(theResult)),
                IsCheckedinEverySelected = searchResults.All(
                    theResult => IsCheckedIn(theResult)),
                IsAnyChangedSelected = searchResults.Any(
                    theResult => IsChanged(theResult)),
            };
        }

        static bool IsCheckedOut(ConfigurationTreeSearchResult searchResult)
        {
            ConfigurationTreeNode node = searchResult.Node;
            if (node == null)
                return false;

            if (node is PrivateConfigurationTreeNode)
                return false;

            bool isAdded;
            // IsCopied is queried before the RevInfo check, so it runs even for nodes that then
            // return false.
            bool isCopied = PlasticGui.Plastic.API.IsCopied(searchResult.FullPath, out isAdded);

            if (node.RevInfo == null)
                return false;

            // A copied or added item counts as checked out even when its revision is not marked
            // checked out.
            return node.RevInfo.CheckedOut || isCopied || isAdded;
        }

        static bool IsCheckedIn(ConfigurationTreeSearchResult searchResult)
        {
            ConfigurationTreeNode node = searchResult.Node;
            if (node == null)
                return false;

            if (node is PrivateConfigurationTreeNode)
                return false;

            if (node.RevInfo == null)
                return false;

            if (node.RevInfo.CheckedOut)
                return false;

            // Due to a client limitation, we can't detect directories checked-out (previous or new) into
            // the selection algorithm but we know that by design they are checked-in. At least the server block
            // if this is not true.
            if (node.IsDirectory)
                return true;

            // Only files reach this point; a file is checked in when it is neither copied nor
            // added.
            bool isAdded;
            bool isCopied = PlasticGui.Plastic.API.IsCopied(searchResult.FullPath, out isAdded);

            return !isCopied && !isAdded;
        }

        static bool IsChanged(ConfigurationTreeSearchResult searchResult)
        {
            ConfigurationTreeNode node = searchResult.Node;
            if (node == null)
                return false;

            if (node is PrivateConfigurationTreeNode)
                return false;

            if (node.RevInfo == null)
                return false;

            // Checked-out items and directories are never reported as changed; for other files the
            // answer comes only from the Changed icon flag set when the result was built.
            if (node.RevInfo.CheckedOut || node.IsDirectory)
                return false;

            return searchResult.IconImageFlags.HasFlag(Codice.ThemeImages.ItemIconImageType.Changed);
        }
    }
}
