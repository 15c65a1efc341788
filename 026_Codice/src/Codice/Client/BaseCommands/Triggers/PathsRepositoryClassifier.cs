/*
 * Groups a list of workspace paths by the repository each one belongs to. The workspace is found
 * from the first path only. From it a map is built: the workspace root points to its root
 * repository, and each xlink mount point points to its xlinked repository. Xlinked server names
 * are normalized so that different spellings or aliases of one server share a single string. When
 * there are several roots, each path goes to the first root that contains it. With only the root
 * repository, every path goes to it. Null is returned when the input, the workspace or the root
 * repository is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Triggers
{
    public static class PathsRepositoryClassifier
    {
        /// <summary>
        /// Every path is assumed to be in the workspace of paths[0]. In the single-repository case
        /// the caller's own list instance becomes the dictionary value, and paths outside the
        /// workspace are not filtered out.
        /// </summary>
        public static Dictionary<RepositorySpec, IList<string>> GetPathsByRepository(
            IList<string> paths)
        {
            if (paths == null || paths.Count == 0)
                return null;

            WorkspaceInfo wkInfo = GetWorkspaceInfo(paths[0]);
            if (wkInfo == null)
                return null;

            var repositoriesByRootPath = GetRepositoriesByRootPath(wkInfo);
            if (repositoriesByRootPath == null || repositoriesByRootPath.Count == 0)
                return null;

            // More than one root means the workspace has xlinks, so each path must be matched
            // against the roots one by one.
            if (repositoriesByRootPath.Count > 1)
                return GetPathsByRepository(paths, repositoriesByRootPath);

            return GetPathsForUniqueRepository(paths, wkInfo, repositoriesByRootPath);
        }

        static WorkspaceInfo GetWorkspaceInfo(string path)
        {
            IWorkspaceHandler workspaceHandler = CmConnection.Get().GetWorkspaceHandler();
            return workspaceHandler.GetWorkspaceFromPath(path);
        }

        static RepositoryInfo GetRootRepository(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler treeHandler)
        {
            return treeHandler.GetRepositoryFromPath(wkInfo.ClientPath);
        }

        static WorkspaceXlinkList GetXlinks(WorkspaceInfo wkInfo, IWorkspaceTreeHandler treeHandler)
        {
            return treeHandler.GetWorkspaceXlinks(wkInfo);
        }

        /// <summary>
        /// Keys are workspace paths: the client path, plus each xlink's repository path converted
        /// into a local path. Dictionary.Add throws on a duplicate key, so each xlink must resolve
        /// to a distinct local path.
        /// </summary>
        static Dictionary<string, RepositorySpec> GetRepositoriesByRootPath(
            WorkspaceInfo wkInfo)
        {
            IWorkspaceTreeHandler treeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            RepositoryInfo rootRepository =
                GetRootRepository(wkInfo, treeHandler);

            if (rootRepository == null)
                return null;

            var repositoriesByRootPath = new Dictionary<string, RepositorySpec>();

            repositoriesByRootPath.Add(wkInfo.ClientPath, rootRepository.GetRepSpec());

            WorkspaceXlinkList xlinks = GetXlinks(wkInfo, treeHandler);

            if (xlinks == null || xlinks.IsEmpty())
                return repositoriesByRootPath;

            // Lookups ignore case, so server strings that differ only in case are treated as one
            // alias. Seeding the map with the root server mapped to itself makes xlinks to that
            // server reuse the root's spelling.
            Dictionary<string, string> serversByAlias =
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            IList<string> uniqueServers = new List<string>();

            uniqueServers.Add(rootRepository.Server);
            serversByAlias.Add(rootRepository.Server, rootRepository.Server);

            RepositorySpec repInfo;
            foreach (WorkspaceXlink xlink in xlinks.GetXLinksList())
            {
                repInfo = GetNormalizedRepSpec(xlink.RepSpec, serversByAlias, uniqueServers);

                repositoriesByRootPath.Add(
                    WorkspacePath.GetWorkspacePathFromCmPath(
                        wkInfo.ClientPath, xlink.Path, Path.DirectorySeparatorChar),
                    repInfo);
            }

            return repositoriesByRootPath;
        }

        /// <summary>
        /// Returns a new spec with only Name and Server copied. The server comes from the alias
        /// cache when it is known. Otherwise the first known server that ServerLocator reports as
        /// the same is used. Failing that, the alias itself becomes a new canonical server. For
        /// example, alias A is not cached and AreSameServer(A, root) is true, so the result uses
        /// the root's server string and A maps to it from then on.
        /// </summary>
        static RepositorySpec GetNormalizedRepSpec(
            RepositorySpec repSpec,
            Dictionary<string, string> serversByAlias,
            IList<string> uniqueServers)
        {
            RepositorySpec result = new RepositorySpec();
            result.Name = repSpec.Name;

            string knownServer;
            if (serversByAlias.TryGetValue(repSpec.Server, out knownServer))
            {
                result.Server = knownServer;
                return result;
            }

            knownServer = FindServer(repSpec.Server, uniqueServers);

            if (string.IsNullOrEmpty(knownServer))
            {
                knownServer = repSpec.Server;
                uniqueServers.Add(repSpec.Server);
            }

            serversByAlias.Add(repSpec.Server, knownServer);

            result.Server = knownServer;
            return result;
        }

        /// <summary>
        /// Checks servers in insertion order, so the root server is tried first. Returns null when
        /// none matches.
        /// </summary>
        static string FindServer(string alias, ICollection<string> servers)
        {
            foreach (string server in servers)
            {
                if (ServerLocator.Get().AreSameServer(alias, server))
                    return server;
            }

            return null;
        }

        static Dictionary<RepositorySpec, IList<string>> GetPathsByRepository(
            IList<string> paths,
            Dictionary<string, RepositorySpec> repositoriesByRootPath)
        {
            // Keys are compared with the normalized comparer, so xlinks that resolved to the same
            // server and name share a single list.
            Dictionary<RepositorySpec, IList<string>> pathsByRepository =
                new Dictionary<RepositorySpec, IList<string>>(
                    new NormalizedRepositorySpecComparer());

            // Roots are tried in the reverse of PathHelper's sort order, and the first containing
            // root wins. That order decides which root claims a path nested under several roots.
            List<string> rootPaths = new List<string>(repositoriesByRootPath.Keys);
            rootPaths.Sort(PathHelper.GetPathSorter());
            rootPaths.Reverse();

            foreach (string path in paths)
            {
                RepositorySpec repInfo =
                    GetRepositoriesByRootPath(path, rootPaths, repositoriesByRootPath);

                // A path that no root contains is left out of the result.
                if (repInfo == null)
                {
                    continue;
                }

                IList<string> repPaths;

                if (!pathsByRepository.TryGetValue(repInfo, out repPaths))
                {
                    repPaths = new List<string>();
                    pathsByRepository.Add(repInfo, repPaths);
                }

                repPaths.Add(path);
            }

            return pathsByRepository;
        }

        /// <summary>
        /// Returns the spec of the first root in the given order that contains the path, or null
        /// when none contains it.
        /// </summary>
        static RepositorySpec GetRepositoriesByRootPath(
            string path,
            List<string> rootPaths,
            Dictionary<string, RepositorySpec> repositoriesByRootPath)
        {
            RepositorySpec repInfo;
            foreach (string rootPath in rootPaths)
            {
                if (!PathHelper.IsContainedOn(path, rootPath))
                {
                    continue;
                }

                if (!repositoriesByRootPath.TryGetValue(rootPath, out repInfo))
                {
                    continue;
                }

                return repInfo;
            }

            return null;
        }

        static Dictionary<RepositorySpec, IList<string>> GetPathsForUniqueRepository(
            IList<string> paths,
            WorkspaceInfo wkInfo,
            Dictionary<string, RepositorySpec> repositoriesByRootPath)
        {
            RepositorySpec repInfo;
            // The only key here is the workspace client path, added first by
            // GetRepositoriesByRootPath.
            if (!repositoriesByRootPath.TryGetValue(wkInfo.ClientPath, out repInfo))
                return null;

            return new Dictionary<RepositorySpec, IList<string>>(
                new NormalizedRepositorySpecComparer())
                {
                    { repInfo, paths }
                };
        }

        /// <summary>
        /// Servers are equal when they match ignoring case. Names must match exactly under the
        /// current culture. Dictionary lookups also need equal hashes, which come from
        /// RepositorySpec's own GetHashCode.
        /// </summary>
        class NormalizedRepositorySpecComparer : IEqualityComparer<RepositorySpec>
        {
            public bool Equals(RepositorySpec x, RepositorySpec y)
            {
                return x.Server.Equals(y.Server, StringComparison.OrdinalIgnoreCase) &&
                        x.Name.Equals(y.Name, StringComparison.CurrentCulture);
            }

            public int GetHashCode(RepositorySpec x)
            {
                return x.GetHashCode();
            }
        }
    }
}
