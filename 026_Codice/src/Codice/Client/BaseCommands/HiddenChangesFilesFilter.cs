/*
 * Decides whether a path's changes are hidden, matching it against patterns from the
 * hidden_changes.conf file. One matcher serves any workspace through
 * MultipleWorkspacesPathMatcher; the other is bound to a single workspace. The bound one can only
 * be obtained from CreateForWorkspace, which initializes it with the workspace path before
 * returning it.
 */
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class HiddenChangesFilesFilter : MultipleWorkspacesPathMatcher, IHiddenChangesFilter
    {
        /// <summary>
        /// FilterWriter reads this name when editing hidden-changes patterns, so both sides touch
        /// the same file.
        /// </summary>
        public static string PATTERNS_FILE_NAME = "hidden_changes.conf";

        public HiddenChangesFilesFilter(IGlobalConfig globalConfig, bool bAllowDownloadGlobalConfigFromServer)
            : base(globalConfig, PATTERNS_FILE_NAME, bAllowDownloadGlobalConfigFromServer)
        {}

        public virtual bool IsHiddenChanged(string fullPath)
        {
            return Match(fullPath);
        }
    }

    public class WkHiddenChangesFilesFilter : SingleWorkspacePathMatcher, IHiddenChangesFilter
    {
        private WkHiddenChangesFilesFilter(IGlobalConfig globalConfig, bool bAllowDownloadGlobalConfigFromServer)
            : base(globalConfig, HiddenChangesFilesFilter.PATTERNS_FILE_NAME, bAllowDownloadGlobalConfigFromServer)
        {}

        /// <summary>
        /// Asserts that wkPath is non-null, then runs Initialize with it before the filter is
        /// handed out.
        /// </summary>
        public static WkHiddenChangesFilesFilter CreateForWorkspace(
            IGlobalConfig globalConfig, string wkPath, bool bAllowDownloadGlobalConfigFromServer)
        {
            CmAssert.AssertIsNotNull(wkPath);

            WkHiddenChangesFilesFilter filter = new WkHiddenChangesFilesFilter(
                globalConfig, bAllowDownloadGlobalConfigFromServer);
            filter.Initialize(wkPath);
            return filter;
        }

        public virtual bool IsHiddenChanged(string fullPath)
        {
            return Match(fullPath);
        }
    }
}
