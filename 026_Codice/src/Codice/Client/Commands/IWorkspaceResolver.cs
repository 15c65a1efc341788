/*
 * Finds the workspace for a given path.
 */
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public interface IWorkspaceResolver
    {
        WorkspaceInfo GetWorkspaceFromPath(string path);
    }
}
