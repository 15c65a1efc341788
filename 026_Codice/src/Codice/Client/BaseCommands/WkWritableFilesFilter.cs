/*
 * Builds a path matcher that decides which files in one workspace are kept writable, reading its
 * patterns from the "writable.conf" file name passed to the base matcher. The factory initializes
 * the matcher for the workspace path and then adds root-level rules for the ignored, cloaked,
 * writable and read-only pattern files. KeepWritable just returns the base Match result for a full
 * path.
 */
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands.Matcher;

namespace Codice.Client.BaseCommands
{
    public class WkWritableFilesFilter : SingleWorkspacePathMatcher
    {
        public static WkWritableFilesFilter CreateForWorkspace(
            IGlobalConfig globalConfig,
            string wkPath,
            bool bAllowDownloadGlobalConfigFromServer)
        {
            WkWritableFilesFilter retVal =
                new WkWritableFilesFilter(globalConfig, bAllowDownloadGlobalConfigFromServer);

            // Initialize runs with the workspace path before the four rules are added to
            // mWkFilter.
            retVal.Initialize(wkPath);

            retVal.mWkFilter.AddRule(GetRootFile(IgnoredFilesFilter.PATTERNS_FILE_NAME));
            retVal.mWkFilter.AddRule(GetRootFile(CloakedFilesFilter.PATTERNS_FILE_NAME));
            retVal.mWkFilter.AddRule(GetRootFile(PATTERN_FILE_NAME));
            retVal.mWkFilter.AddRule(GetRootFile(WkReadOnlyFilesFilter.PATTERN_FILE_NAME));

            return retVal;
        }

        public bool KeepWritable(string fullPath)
        {
            return Match(fullPath);
        }

        WkWritableFilesFilter(
            IGlobalConfig globalConfig,
            bool bAllowDownloadGlobalConfigFromServer)
            : base(
                globalConfig,
                PATTERN_FILE_NAME,
                bAllowDownloadGlobalConfigFromServer)
        {
        }

        /// <summary>
        /// Prefixes a slash, so "writable.conf" becomes "/writable.conf", a path rooted at the
        /// workspace.
        /// </summary>
        static string GetRootFile(string fileName)
        {
            return string.Format("/{0}", fileName);
        }

        public static string PATTERN_FILE_NAME = "writable.conf";
    }
}
