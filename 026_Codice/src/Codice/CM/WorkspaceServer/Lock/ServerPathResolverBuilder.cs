/*
 * Chooses how server paths are computed: relative to the mount when the workspace tree has no
 * transformer rules, otherwise through the tree's own mapping, where the mount is not used.
 */
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.Tree;

namespace Codice.CM.WorkspaceServer.Lock
{
    internal static class ServerPathResolverBuilder
    {
        internal static IServerPathResolver Build(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (!wkTree.HasTransformerRules())
                return new RelativePathResolver(mount);

            return new TransformedServerPathResolver(wkTree);
        }
    }
}
