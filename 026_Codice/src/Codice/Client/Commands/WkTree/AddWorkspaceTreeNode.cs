/*
 * Pairs a root path with a workspace tree node, both stored as given.
 */
namespace Codice.Client.Commands.WkTree
{
    public class AddWorkspaceTreeNode
    {
        public string RootPath;
        public WorkspaceTreeNode Node;

        public AddWorkspaceTreeNode(
            string rootPath, WorkspaceTreeNode rootNode)
        {
            RootPath = rootPath;
            Node = rootNode;
        }
    }
}
