/*
 * Gets a workspace tree node for a path, either within a given workspace with a recursion flag, or
 * from the path alone.
 */
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public interface IWorkspaceWkNodeFinder
    {
        WorkspaceTreeNode GetWorkspaceTree(
            WorkspaceInfo wkInfo, string path, bool bRecurse);

        WorkspaceTreeNode GetWorkspaceTree(string path);
    }
}
