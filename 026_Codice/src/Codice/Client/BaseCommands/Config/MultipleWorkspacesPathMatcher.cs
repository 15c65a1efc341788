/*
 * Matches paths against filter rules chosen by the workspace that holds each path, and keeps one
 * cached Filter per workspace location. GetPatternsForPath resolves the location, builds the
 * filter from the main or workspace rules, appends every global pattern, and caches the result.
 * AddGlobalPattern records the pattern and also appends it to each filter already cached, so
 * filters built before and after the call both carry it. One lock guards both collections.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Matcher;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Config
{
    /// <summary>
    /// A path matcher for paths of any workspace: each path is matched with the rules of the
    /// workspace that holds it (loaded once per workspace), plus the global patterns added in
    /// code. A path out of every workspace gets the install rules only.
    /// </summary>
    public abstract class MultipleWorkspacesPathMatcher : WorkspacePathMatcher
    {
        protected MultipleWorkspacesPathMatcher(
            IGlobalConfig globalConfig,
            string fileName,
            bool bAllowDownloadGlobalConfigFromServer)
            : base(globalConfig, fileName, bAllowDownloadGlobalConfigFromServer)
        {
        }

        protected bool Match(string fullPath)
        {
            return Match(fullPath, GetWorkspaceLocation(fullPath));
        }

        protected void AddGlobalPattern(string pattern)
        {
            // Holding the lock for both steps means a filter being built concurrently cannot miss
            // a newly added pattern.
            lock (mLock)
            {
                mGlobalPatterns.Add(pattern);

                foreach (Filter filter in mFiltersByWorkspace.Values)
                    filter.AddRule(pattern);
            }
        }

        protected virtual string GetWorkspaceLocation(string path)
        {
            WorkspaceInfo wkInfo = CmConnection.Get().GetWorkspaceHandler()
                .GetWorkspaceFromPath(path);

            return wkInfo == null ? null : wkInfo.ClientPath;
        }

        protected override Filter GetPatternsForPath(string fullPath)
        {
            string wkPath = GetWorkspaceLocation(fullPath);
            // All paths outside any workspace share the empty-string key, so they share one cached
            // filter.
            string key = wkPath ?? string.Empty;

            lock (mLock)
            {
                Filter result;
                if (mFiltersByWorkspace.TryGetValue(key, out result))
                    return result;

                result = wkPath == null ? GetMainFilter() : GetWorkspaceFilter(wkPath);

                // When neither source yields a filter, a new one is used so the global patterns
                // still apply.
                if (result == null)
                    result = GetNewFilter();

                foreach (string pattern in mGlobalPatterns)
                    result.AddRule(pattern);

                mFiltersByWorkspace.Add(key, result);
                return result;
            }
        }

        readonly List<string> mGlobalPatterns = new List<string>();
        readonly Dictionary<string, Filter> mFiltersByWorkspace = new Dictionary<string, Filter>();
        readonly object mLock = new object();
    }
}
