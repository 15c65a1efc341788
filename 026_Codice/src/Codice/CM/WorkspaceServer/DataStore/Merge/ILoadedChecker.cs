using Codice.Client.Commands.Mount;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    /// <summary>
    /// Tells whether an item of a mount is loaded in the workspace.
    /// </summary>
    public interface ILoadedChecker
    {
        bool IsItemLoaded(MountPointId mountId, object itemId);
    }
}
