/*
 * Bundles, for one path being updated, the workspace tree node, the server tree node, the disk
 * node and the owning mount. Only WkNode can be replaced, through UpdateWorkspaceNode; the other
 * fields are fixed at construction.
 */
using System.IO;

using Codice.CM.Common.Tree;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
namespace Codice.Client.BaseCommands.Update
{
    internal class UpdateNode
    {
        internal UpdateNode(
            WorkspaceTreeNode wkNode, TreeNode treeNode, FsNode fsNode,
            MountPoint mount, string path)
        {
            WkNode = wkNode;
            TreeNode = treeNode;
            FsNode = fsNode;
            Mount = mount;
            Path = path;
        }

        internal void UpdateWorkspaceNode(WorkspaceTreeNode wkNode)
        {
            WkNode = wkNode;
        }

        internal readonly string Path;
        internal readonly TreeNode TreeNode;
        internal readonly MountPoint Mount;
        internal readonly FsNode FsNode;

        internal WorkspaceTreeNode WkNode;
    }
}
