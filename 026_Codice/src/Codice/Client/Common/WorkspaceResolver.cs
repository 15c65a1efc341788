using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;

namespace Codice.Client.Common
{
    /// <summary>
    /// Finds the workspace that contains a path, caching each result under the workspace root path.
    /// </summary>
    public class WorkspaceResolver :
        IWorkspaceResolver
    {
        public WorkspaceResolver()
            : this(new PathResolver())
        {
        }

        public WorkspaceResolver(IPathResolver pathResolver)
        {
            mPathResolver = pathResolver;
            mWorkspaceHandler = CmConnection.Get().GetWorkspaceHandler();
        }

        public WorkspaceInfo GetWorkspaceFromPath(string path)
        {
            path = mPathResolver.GetPath(path);

            // It's faster to cache the results by path (workspace) instead of the path itself
            // as much as we look for the same workspace over and over again so even not exact
            // paths produce cache hits.
            foreach(string key in mCache.Keys)
            {
                // Any cached workspace root that contains the path is a hit. The first match in
                // dictionary order is returned.
                if (!PathHelper.IsContainedOn(path, key))
                    continue;

                WorkspaceInfo result;
                if (mCache.TryGetValue(key, out result))
                    return result;
            }

            WorkspaceInfo wkInfo = mWorkspaceHandler.GetWorkspaceFromPath(path);

            if (wkInfo == null)
                return null;

            // Keyed by the workspace root, not by the query path, so later paths anywhere under it
            // hit the cache. Misses that return null are not cached.
            mCache[wkInfo.ClientPath] = wkInfo;

            return wkInfo;
        }

        IPathResolver mPathResolver;
        IWorkspaceHandler mWorkspaceHandler;

        Dictionary<string, WorkspaceInfo> mCache = new Dictionary<string, WorkspaceInfo>();
    }
}
