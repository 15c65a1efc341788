/*
 * Base for matchers that test a path against patterns from a named configuration file. Subclasses
 * decide which filter applies to a path. This class builds filters by merging, in order, the
 * workspace's own file, the installation file, and the global configuration file resolved for a
 * workspace or a repository. Missing or empty sources are skipped. Paths are converted to server
 * form before they are matched.
 */
using System;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Commands.Matcher;

using Codice.CM.Common;

using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public abstract class WorkspacePathMatcher
    {
        private readonly IGlobalConfig mGlobalConfig;
        private readonly bool mbAllowDownloadGlobalConfigFromServer;

        readonly string mFileName;

        protected abstract Filter GetPatternsForPath(string fullPath);

        /// <summary>
        /// Null or empty paths never match, and neither do paths that get no filter or an empty
        /// one. Otherwise the path is made workspace-relative when it lies inside wkPath; a null
        /// wkPath is treated as empty.
        /// </summary>
        public bool Match(
            string fullPath,
            string wkPath
        )
        {
            if (string.IsNullOrEmpty(fullPath))
                return false;

            Filter filter = GetPatternsForPath(fullPath);

            if (filter == null || filter.IsEmpty)
                return false;

            fullPath = GetServerPath(fullPath, wkPath ?? string.Empty);
            return PathMatcher.Match(filter, fullPath);
        }

        public bool AreRulesDefinedForPath(string fullPath)
        {
            Filter filter = GetPatternsForPath(fullPath);

            return filter != null && !filter.IsEmpty;
        }

        protected WorkspacePathMatcher(
            IGlobalConfig globalConfig,
            string fileName,
            bool bAllowDownloadGlobalConfigFromServer)
        {
            mGlobalConfig = globalConfig;
            mFileName = fileName;
            mbAllowDownloadGlobalConfigFromServer = bAllowDownloadGlobalConfigFromServer;
        }

        protected Filter GetWorkspaceFilter(string wkPath)
        {
            return MergeFilters(
                GetLocalWorkspaceFilter(wkPath),
                GetMainFilter(),
                GetGlobalFilter(wkPath));
        }

        protected Filter GetWorkspaceFilterFromRepSpec(
            RepositorySpec repSpec,
            string wkFilterFilePath)
        {
            return MergeFilters(
                GetFilterFormFile(wkFilterFilePath),
                GetMainFilter(),
                GetGlobalFilterFromRepSpec(repSpec));
        }

        protected virtual Filter GetMainFilter()
        {
            Filter mainFilters = GetNewFilter();

            FilterReader.LoadMatchPatterns(
                mainFilters,
                WorkspaceFilter.GetInstallConfigurationFile(mFileName));

            return mainFilters;
        }

        protected virtual string GetWorkspaceConfigurationFile(string wkPath)
        {
            return WorkspaceFilter.GetWorkspaceConfigurationFile(wkPath, mFileName);
        }

        protected virtual Filter GetNewFilter()
        {
            return WorkspaceFilter.GetNewFilter();
        }

        /// <summary>
        /// Inside the workspace, the path takes its repository form through WorkspacePath. Outside
        /// it on Windows, backslashes become slashes; for example, "C:\other\a.txt" becomes
        /// "C:/other/a.txt" and is matched in that form.
        /// </summary>
        protected static string GetServerPath(string fullPath, string wkPath)
        {
            if (WorkspacePath.InCmPath(fullPath, wkPath))
                return WorkspacePath.CmPathFromWorkspacePath(fullPath, wkPath);

            return PlatformIdentifier.IsWindows() ? fullPath.Replace("\\", "/") : fullPath;
        }

        Filter GetLocalWorkspaceFilter(string wkPath)
        {
            return GetFilterFormFile(GetWorkspaceConfigurationFile(wkPath));
        }

        /// <summary>
        /// A null or empty file path gives null, which MergeFilters skips; otherwise a fresh filter
        /// is filled by FilterReader.
        /// </summary>
        Filter GetFilterFormFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return null;
            Filter filter = GetNewFilter();
            FilterReader.LoadMatchPatterns(filter, filePath);
            return filter;
        }

        /// <summary>
        /// There are no global rules when the workspace path is empty or when the workspace itself
        /// lies under the global-configuration workspace base path. A null file path from the
        /// global config also means there are none.
        /// </summary>
        Filter GetGlobalFilter(string wkPath)
        {
            if (string.IsNullOrEmpty(wkPath))
                return null;

            if (IsConfigWorkspace(wkPath))
                return null;

            string filePath = mGlobalConfig.GetGlobalConfigFileNameForWorkspace(
                wkPath,
                "workspacetree",
                mFileName,
                mbAllowDownloadGlobalConfigFromServer);

            if (filePath == null)
                return null;

            Filter filter = GetNewFilter();
            FilterReader.LoadMatchPatterns(filter, filePath);
            return filter;
        }

        Filter GetGlobalFilterFromRepSpec(RepositorySpec repSpec)
        {
            string filePath = mGlobalConfig.GetGlobalConfigFileNameForRepository(
                repSpec,
                "workspacetree",
                mFileName,
                mbAllowDownloadGlobalConfigFromServer);

            if (filePath == null)
                return null;

            Filter filter = GetNewFilter();
            FilterReader.LoadMatchPatterns(filter, filePath);
            return filter;
        }

        /// <summary>
        /// This is a prefix test: case-insensitive on Windows and case-sensitive elsewhere. For
        /// example, on Windows "c:\GC\wk1" starts with "C:\gc".
        /// </summary>
        bool IsConfigWorkspace(string wkPath)
        {
            string globalConfigWkBasePath = GlobalConfigPath.GetGlobalConfigWorkspaceBasePath();

            mLog.DebugFormat("Checking IsConfigWorkspace - wkPath: '{0}' " +
                "globalConfigWkBasePath: '{1}'", wkPath, globalConfigWkBasePath);

            StringComparison comparison = PlatformIdentifier.IsWindows()
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;

            return wkPath.StartsWith(globalConfigWkBasePath, comparison);
        }

        /// <summary>
        /// Always returns a non-null filter, which may be empty. Null and empty inputs are skipped,
        /// and the rest are added in argument order.
        /// </summary>
        Filter MergeFilters(params Filter[] filters)
        {
            Filter mergedFilters = GetNewFilter();

            foreach (Filter filter in filters)
            {
                if (filter == null || filter.IsEmpty)
                    continue;

                mergedFilters.AddFilter(filter);
            }

            return mergedFilters;
        }

        private static readonly ILog mLog = LogManager.GetLogger("WorkspacePathMatcher");
    }
}
