/*
 * Matches paths against one filter built for a single workspace. A subclass calls Initialize or
 * InitializeFromRepSpec, which stores the workspace path and the merged filter. Every later Match
 * uses that filter whatever path is asked about, and relativizes paths against the stored
 * workspace path.
 */
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands.Matcher;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public abstract class SingleWorkspacePathMatcher : WorkspacePathMatcher
    {
        protected Filter mWkFilter;
        protected string mWkPath;

        protected SingleWorkspacePathMatcher(
            IGlobalConfig globalConfig,
            string fileName,
            bool bAllowDownloadGlobalConfigFromServer)
            : base(globalConfig, fileName, bAllowDownloadGlobalConfigFromServer)
        {
        }

        /// <summary>
        /// Before either initializer runs, mWkFilter is null, so the base Match returns false.
        /// </summary>
        protected bool Match(string fullPath)
        {
            return Match(fullPath, mWkPath);
        }

        public bool AreRulesDefined()
        {
            return mWkFilter != null && !mWkFilter.IsEmpty;
        }

        protected void Initialize(string wkPath)
        {
            mWkPath = wkPath;
            mWkFilter = GetWorkspaceFilter(wkPath);
        }

        protected void InitializeFromRepSpec(RepositorySpec repSpec, string wkPath, string wkFilterFilePath)
        {
            mWkPath = wkPath;
            mWkFilter = GetWorkspaceFilterFromRepSpec(repSpec, wkFilterFilePath);
        }

        /// <summary>
        /// The path is ignored, because one filter serves every path.
        /// </summary>
        protected override Filter GetPatternsForPath(string path)
        {
            return mWkFilter;
        }
    }
}
