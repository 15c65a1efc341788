/*
 * Reads the changeset loaded in a workspace, either for the whole workspace or for one mount.
 */
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public interface IWorkspaceLoadedChangesetFinder
    {
        long GetLoadedChangeset(
            WorkspaceInfo wkInfo);

        long GetLoadedChangeset(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount);
    }
}
