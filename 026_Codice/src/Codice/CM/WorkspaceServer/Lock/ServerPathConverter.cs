/*
 * Rewrites each lock item's CmPath in place with the server path from the resolver that
 * ServerPathResolverBuilder chooses; a null or empty collection returns before the workspace tree
 * is looked up.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.Lock
{
    internal static class ServerPathConverter
    {
        internal static void ConvertLocalPathsToServerPaths(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            ICollection<ExtendedLockRepItem> localLocks)
        {
            if (localLocks == null || localLocks.Count == 0)
                return;

            IServerPathResolver resolver = ServerPathResolverBuilder.Build(wkInfo, mount);

            foreach (ExtendedLockRepItem item in localLocks)
                item.SetNewCmPath(resolver.GetServerCmPath(item.CmPath));
        }
    }
}
