/*
 * Lists a workspace directory's children by merging controlled nodes from the workspace tree with
 * entries read from disk through an FsReader. Controlled children come first. When private items
 * are wanted, each disk entry whose name matches no controlled child becomes a
 * PrivateConfigurationTreeNode appended after them. Checked-out controlled children take their
 * size from the matching disk entry. The other members fetch the workspace root node, the internal
 * changes tree, or the mount point containing a client path.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;

namespace Codice.Client.GameUI.Trees
{
    public static class WorkspaceTreeLoader
    {
        public static TreeChangedNode UnsafeGetInternalChangedTree(WorkspaceInfo wkInfo)
        {
            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            return wkTreeHandler.UnsafeGetInternalChangesTree(wkInfo);
        }

        public static List<ConfigurationTreeNode> GetChildren(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            string path,
            bool bOnlyControlled,
            FsReader fsReader)
        {
            List<ConfigurationTreeNode> children = new List<ConfigurationTreeNode>();

            ConfigurationTreeNode wkNode = LoadFromWorkspace(wkInfo, path);

            // The disk listing is read once and shared. UpdateCheckedOutSizes reads it, then
            // LoadPrivateChildren removes controlled names from it, so the dictionary is consumed
            // by this call.
            Dictionary<string, FsNode> fsChildren = fsReader.GetNodesHashed(path);

            if (wkNode != null
                && wkNode.HasChildren)
            {
                UpdateCheckedOutSizes(fsChildren, fsReader, wkNode.Children);
                children.AddRange(wkNode.Children);
            }

            // With bOnlyControlled, the disk listing serves only to refresh checked-out sizes.
            if (bOnlyControlled)
                return children;

            // The workspace tree node doesn't exist.
            // This is a private one
            List<ConfigurationTreeNode> privateChildren =
                LoadPrivateChildren(mount, path, children, fsChildren, fsReader);

            children.AddRange(privateChildren);
            return children;
        }

        public static ConfigurationTreeNode GetRoot(
            WorkspaceInfo wkInfo)
        {
            return LoadFromWorkspace(wkInfo, wkInfo.ClientPath);
        }

        public static MountPoint GetMountPointFromPath(WorkspaceInfo wkInfo, string path)
        {
            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            // The client path is converted to a repository-style path relative to the workspace
            // before the mount lookup. The result is null when the handler finds no mount.
            MountPointWithPath mountWithPath = wkTreeHandler.GetMountPointFromCmPath(
                wkInfo, WorkspacePath.ClientToCM(path, wkInfo.ClientPath));

            return mountWithPath == null ? null : mountWithPath.Mount;
        }

        private static List<ConfigurationTreeNode> LoadPrivateChildren(
            MountPoint mount,
            string path,
            List<ConfigurationTreeNode> controlledChildren,
            Dictionary<string, FsNode> fsChildren,
            FsReader fsReader)
        {
            List<ConfigurationTreeNode> privateChildren = new List<ConfigurationTreeNode>();

            // A missing or empty disk listing means there are no private children.
            if (fsChildren == null || fsChildren.Count == 0)
                return privateChildren;

            FsNode fsChild;

            // Removing every disk entry that matches a controlled child leaves only entries with
            // no controlled counterpart, which are the private ones.
            foreach (ConfigurationTreeNode controlledChild in controlledChildren)
            {
                fsChild = fsReader.FindFsNode(fsChildren, controlledChild.Name);
                if (fsChild.Name == string.Empty)
                    continue;

                fsChildren.Remove(fsChild.Name);
            }

            foreach (FsNode aux in fsChildren.Values)
            {
                fsChild = aux;

                privateChildren.Add(
                    new PrivateConfigurationTreeNode(mount, fsChild, path));
            }

            return privateChildren;
        }

        /// <summary>
        /// Only checked-out children get the on-disk size. Other children keep the size from their
        /// revision.
        /// </summary>
        static void UpdateCheckedOutSizes(
            Dictionary<string, FsNode> fsChildren,
            FsReader fsReader,
            List<ConfigurationTreeNode> children)
        {
            FsNode comparingFsNode;

            foreach (ConfigurationTreeNode child in children)
            {
                if (!child.RevInfo.CheckedOut)
                    continue;

                comparingFsNode = fsReader.FindFsNode(fsChildren, child.Name);

                if (comparingFsNode.Name == string.Empty)
                    continue;

                child.RevInfo.Size = comparingFsNode.Size;
            }
        }

        /// <summary>
        /// Loads through GetLocalNode, so the node includes uncontrolled items.
        /// </summary>
        static ConfigurationTreeNode LoadFromWorkspace(
            WorkspaceInfo wkInfo, string path)
        {
            return LocalConfigurationTreeLoader.GetLocalNode(wkInfo, path);
        }
    }
}
