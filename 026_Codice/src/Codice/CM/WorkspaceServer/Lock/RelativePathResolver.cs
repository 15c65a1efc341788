/*
 * Maps a cm path to the server path by asking the mount point for the path relative to it; the
 * builder picks this resolver when the workspace tree has no transformer rules.
 */
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.Lock
{
    internal class RelativePathResolver : IServerPathResolver
    {
        internal RelativePathResolver(
            MountPointWithPath mount)
        {
            mMount = mount;
        }

        public string GetServerCmPath(string cmPath)
        {
            return mMount.GetRelativeCmPath(cmPath);
        }

        MountPointWithPath mMount;
    }
}
