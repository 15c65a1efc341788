/*
 * Contract for finding a workspace's mount points by id, by workspace path, by cm path, or by
 * repository given as RepositoryInfo or RepositorySpec. Only the id lookup takes
 * bFailIfDoesntExist. GetMountPointsParentsOfFromRootToBottom returns a list of mounts for a cm
 * path.
 */
using System.Collections.Generic;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public interface IWorkspaceMountFinder
    {
        MountPointWithPath GetMountPointFromId(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            bool bFailIfDoesntExist);

        MountPointWithPath GetMountPointFromPath(string path);

        MountPointWithPath GetMountPointFromCmPath(
            WorkspaceInfo wkInfo,
            string path);

        IList<MountPointWithPath> GetMountPointsParentsOfFromRootToBottom(
            WorkspaceInfo wkInfo,
            string cmPath);

        MountPointWithPath GetMountPointFromRep(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo);

        MountPointWithPath GetMountPointFromRep(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec);
    }
}
