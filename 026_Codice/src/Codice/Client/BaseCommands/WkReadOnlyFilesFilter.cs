/*
 * Decides whether a workspace file should be set read-only, by matching its path against patterns
 * from readonly.conf. Instances come only from CreateForWorkspace, which runs Initialize with the
 * workspace path before returning the filter, so Match always works on loaded patterns.
 */
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class WkReadOnlyFilesFilter : SingleWorkspacePathMatcher
    {
        public static string PATTERN_FILE_NAME = "readonly.conf";

        private WkReadOnlyFilesFilter(IGlobalConfig globalConfig, bool bAllowDownloadGlobalConfigFromServer)
            : base(globalConfig, PATTERN_FILE_NAME, bAllowDownloadGlobalConfigFromServer)
        {}

        public static WkReadOnlyFilesFilter CreateForWorkspace(
            IGlobalConfig globalConfig, string wkPath, bool bAllowDownloadGlobalConfigFromServer)
        {
            WkReadOnlyFilesFilter filter = new WkReadOnlyFilesFilter(
                globalConfig, bAllowDownloadGlobalConfigFromServer);
            filter.Initialize(wkPath);
            return filter;
        }

        public bool SetAsReadOnly(string fullPath)
        {
            return Match(fullPath);
        }
    }
}
