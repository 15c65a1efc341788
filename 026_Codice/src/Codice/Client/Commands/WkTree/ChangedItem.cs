namespace Codice.Client.Commands.WkTree
{
    /// <summary>
    /// A controlled item whose file changed on disk, with its workspace tree node.
    /// </summary>
    public class ChangedItem
    {
        public string Path;
        public WorkspaceTreeNode WkNode;
    }
}
