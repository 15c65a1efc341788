/*
 * Decides whether paths are ignored, using patterns from ignore.conf. Both variants always ignore
 * the workspace config directory. The multi-workspace filter does this through a global "**\"
 * pattern, and the workspace-bound filter through a root-relative "/" rule. The multi-workspace
 * filter can also resolve a path's workspace from a caller-filled list instead of the base lookup.
 * For exception checks, a path is converted to a server path relative to its workspace before the
 * matching filter is queried.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Commands.Matcher;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class IgnoredFilesFilter : MultipleWorkspacesPathMatcher, IIgnoredFilter
    {
        public static string PATTERNS_FILE_NAME = "ignore.conf";

        public IgnoredFilesFilter(IGlobalConfig globalConfig, bool bAllowDownloadGlobalConfigFromServer)
            : base(globalConfig, PATTERNS_FILE_NAME, bAllowDownloadGlobalConfigFromServer)
        {
            AddGlobalPattern("**\\" + ClientConfig.Get().GetWkConfigDir());
        }

        /// <summary>
        /// Returns false when no patterns apply to the path. Otherwise, an empty workspace location
        /// is used when none is found.
        /// </summary>
        bool IIgnoredFilter.HasRelevantExceptionsUnderPath(string path)
        {
            Filter filter = GetPatternsForPath(path);

            if (filter == null)
                return false;

            return filter.ContainsExceptionsUnder(
                GetServerPath(path, GetWorkspaceLocation(path) ?? string.Empty));
        }

        public bool IsIgnored(string fullPath)
        {
            return Match(fullPath);
        }

        public bool UseCachedWorkspaces
        {
            get { return mbUseCachedWorkspaces; }
            set { mbUseCachedWorkspaces = value; }
        }

        public void AddWkPath(string path)
        {
            mCachedWkPaths.Add(path);
        }

        /// <summary>
        /// With caching on, cached roots are checked in insertion order, and the first one equal to
        /// or a parent of the path wins. A parent root added before a nested one therefore shadows
        /// it. Null means no cached root matched.
        /// </summary>
        protected override string GetWorkspaceLocation(string path)
        {
            if (!mbUseCachedWorkspaces)
                return base.GetWorkspaceLocation(path);

            foreach (string wkPath in mCachedWkPaths)
            {
                if (wkPath.Equals(path))
                    return wkPath;
                if (PathHelper.IsParentOf(wkPath, path))
                    return wkPath;
            }
            return null;
        }

        /// <summary>
        /// Off by default, so the base workspace lookup is used until a caller enables caching and
        /// adds paths.
        /// </summary>
        bool mbUseCachedWorkspaces = false;
        List<string> mCachedWkPaths = new List<string>();
    }

    public class WkIgnoredFilesFilter : SingleWorkspacePathMatcher, IIgnoredFilter
    {
        private WkIgnoredFilesFilter(IGlobalConfig globalConfig, bool bAllowDownloadGlobalConfigFromServer)
            : base(globalConfig, IgnoredFilesFilter.PATTERNS_FILE_NAME, bAllowDownloadGlobalConfigFromServer)
        {}

        bool IIgnoredFilter.HasRelevantExceptionsUnderPath(string path)
        {
            // Relies on mWkFilter and mWkPath having been set up by one of the factory methods'
            // initialization calls.
            return mWkFilter.ContainsExceptionsUnder(
                GetServerPath(path, mWkPath ?? string.Empty));
        }

        public static WkIgnoredFilesFilter CreateForWorkspace(
            IGlobalConfig globalConfig, string wkPath, bool bAllowDownloadGlobalConfigFromServer)
        {
            CmAssert.AssertIsNotNull(wkPath);

            WkIgnoredFilesFilter filter = new WkIgnoredFilesFilter(
                globalConfig, bAllowDownloadGlobalConfigFromServer);
            filter.Initialize(wkPath);

            // The config-directory rule is added after initialization, so it is ignored even if no
            // pattern file lists it.
            filter.mWkFilter.AddRule("/" + ClientConfig.Get().GetWkConfigDir());

            return filter;
        }

        /// <summary>
        /// Same as CreateForWorkspace, but initializes from a repository spec and an explicit
        /// filter file path.
        /// </summary>
        public static WkIgnoredFilesFilter CreateForWorkspaceFromRepSpec(
            IGlobalConfig globalConfig, RepositorySpec repSpec, string wkPath,
            string wkFilterFilePath, bool bAllowDownloadGlobalConfigFromServer)
        {
            CmAssert.AssertIsNotNull(wkPath);
            WkIgnoredFilesFilter filter = new WkIgnoredFilesFilter(
                globalConfig, bAllowDownloadGlobalConfigFromServer);
            filter.InitializeFromRepSpec(repSpec, wkPath, wkFilterFilePath);

            filter.mWkFilter.AddRule("/" + ClientConfig.Get().GetWkConfigDir());

            return filter;
        }

        public virtual bool IsIgnored(string fullPath)
        {
            return Match(fullPath);
        }
    }
}
