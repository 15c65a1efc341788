/*
 * Maps a cm path back to its original, mount-relative server path through the workspace tree;
 * ServerPathResolverBuilder selects it when transformer rules are present.
 */
using Codice.CM.WorkspaceServer.Tree;

namespace Codice.CM.WorkspaceServer.Lock
{
    internal class TransformedServerPathResolver : IServerPathResolver
    {
        internal TransformedServerPathResolver(
            WorkspaceTree wkTree)
        {
            mWkTree = wkTree;
        }

        public string GetServerCmPath(string cmPath)
        {
            return mWkTree.GetMountPointRelativeOriginalCmPath(cmPath);
        }

        WorkspaceTree mWkTree;
    }
}
