/*
 * A cloaked-path filter bound to one workspace. The factory asserts that a workspace path is
 * given, builds the instance with the cloaked.conf file name, and initializes it from that path.
 * IsCloaked then matches against the merged workspace, installation and global rules.
 */
using Codice.Client.BaseCommands.Config;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class WkCloakedFilesFilter : SingleWorkspacePathMatcher, ICloakedFilter
    {
        public static WkCloakedFilesFilter CreateForWorkspace(
            IGlobalConfig globalConfig, string wkPath,
            bool bAllowDownloadGlobalConfigFromServer)
        {
            CmAssert.AssertIsNotNull(wkPath);

            WkCloakedFilesFilter filter = new WkCloakedFilesFilter(globalConfig, bAllowDownloadGlobalConfigFromServer);
            filter.Initialize(wkPath);
            return filter;
        }

        public virtual bool IsCloaked(string fullPath)
        {
            return Match(fullPath);
        }

        /// <summary>
        /// The constructor is private, so instances come only from CreateForWorkspace, which makes
        /// the Initialize call the filter needs before matching.
        /// </summary>
        WkCloakedFilesFilter(
            IGlobalConfig globalConfig,
            bool bAllowDownloadGlobalConfigFromServer)
            : base(globalConfig,
                CloakedFilesFilter.PATTERNS_FILE_NAME,
                bAllowDownloadGlobalConfigFromServer)
        {
        }
    }
}
