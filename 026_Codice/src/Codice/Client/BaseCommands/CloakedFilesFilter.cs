/*
 * Decides whether a path is cloaked by handing the cloaked.conf file name and the global-config
 * download flag to the inherited multi-workspace matcher, whose Match gives the answer.
 */
using Codice.Client.BaseCommands.Config;

namespace Codice.Client.BaseCommands
{
    public class CloakedFilesFilter : MultipleWorkspacesPathMatcher, ICloakedFilter
    {
        public CloakedFilesFilter(
            IGlobalConfig globalConfig,
            bool bAllowDownloadGlobalConfigFromServer)
            : base(globalConfig, PATTERNS_FILE_NAME, bAllowDownloadGlobalConfigFromServer)
        {
        }

        public virtual bool IsCloaked(string fullPath)
        {
            return Match(fullPath);
        }

        public static string PATTERNS_FILE_NAME = "cloaked.conf";
    }
}
