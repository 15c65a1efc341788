/*
 * Provides two ways of turning a path search result into the directory shown for it. One shows the
 * parent directory relative to the workspace root, prefixed with the platform separator. The other
 * returns the parent directory of the full path as it stands.
 */
using System.IO;

using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class WorkspaceSearchResultPathResolver : ISearchResultPathFormatter
    {
        public WorkspaceSearchResultPathResolver(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        /// <summary>
        /// The relative path is reduced to its directory before the separator is added, so the
        /// result names the folder that holds the item and not the item itself.
        /// </summary>
        string ISearchResultPathFormatter.GetPath(PathSearchResult searchResult)
        {
            return string.Format("{0}{1}",
                Path.DirectorySeparatorChar,
                Path.GetDirectoryName(
                    WorkspacePath.GetWorkspaceRelativePath(
                        mWkInfo.ClientPath, searchResult.FullPath)));
        }

        WorkspaceInfo mWkInfo;
    }

    public class CmSearchResultPathResolver : ISearchResultPathFormatter
    {
        string ISearchResultPathFormatter.GetPath(PathSearchResult searchResult)
        {
            // Uses the full path as given, with no workspace prefix removed.
            return WorkspacePath.GetParentDirectory(searchResult.FullPath);
        }
    }
}
