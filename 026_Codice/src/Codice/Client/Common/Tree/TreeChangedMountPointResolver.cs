using Codice.CM.Common;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using System.Collections.Generic;

namespace Codice.Client.Common.Tree
{
    /// <summary>
    /// Provides functionality to identify mountpoints and their parents based on changelists.
    /// </summary>
    public static class TreeChangedMountPointResolver
    {
        /// <summary>
        /// Determines if the node is the root of the mount point identified by the id.
        /// </summary>
        /// <param name="mountId"> MountPointId of the node to check. </param>
        /// <param name="node"> Node to check if it is a mount point with the given id. </param>
        /// <returns> True of it is a mountpoint, false otherwise. </returns>
        public static bool IsMountPointRoot(
            MountPointId mountId,
            TreeChangedNode node)
        {
            // A node without a parent is the tree root, which only matches the workspace root id.
            if (node.Parent == null)
                return mountId.IsWorkspaceRoot;

            // From here on the node has a parent, so it can no longer be the workspace root mount.
            if (mountId.IsWorkspaceRoot)
                return false;

            if (!node.Xlinked)
                return false;

            // An xlink mount id is built from the xlink GUID and the mount id of the parent, so
            // two equal GUIDs under different parent mounts give different ids.
            var xlinkMountPointId = MountPointId.BuildForXlink(
                node.Xlink.GUID,
                GetMountPointId(node.Parent));

            return mountId.Equals(xlinkMountPointId);
        }

        /// <summary>
        /// MountPointId for the given node.
        /// </summary>
        /// <param name="node"> Node to ge the MountPointId of. </param>
        /// <returns> MountPointId where the node is in the respository. </returns>
        public static MountPointId GetMountPointId(TreeChangedNode node)
        {
            // A null node gives a null id rather than the workspace root.
            if (node == null)
                return null;

            Stack<TreeChangedNode> parentMountRoots = GetParentMountRootNodes(node);

            return GetMountPointId(parentMountRoots);
        }

        /// <summary>
        /// List of the mount point roots that are a parent of the given node. The TreeChangedNodes in this list will be 
        /// transform mount point, or xlink mount point roots.
        /// </summary>
        /// <param name="node"> Node to get the mount point roots of. </param>
        /// <returns> List of the tree changed nodes that are mount roots and parents of the given node. </returns>
        private static Stack<TreeChangedNode> GetParentMountRootNodes(
            TreeChangedNode node)
        {
            var mountRoots = new Stack<TreeChangedNode>();
            // Walks up from the node to the root, so the first node pushed is the deepest and the
            // last pushed is the topmost. Popping therefore yields the mounts from top to leaf.
            while (node != null)
            {
                // A transformed node carries its full mount id, so nothing above it needs to be
                // collected.
                if (node.IsTransformed)
                {
                    // From this point forward the mount id doesn't change
                    mountRoots.Push(node);
                    break;
                }

                // An xlinked node that is also transformed never reaches this line, because the
                // transformed check breaks out first.
                if (node.Xlinked)
                    mountRoots.Push(node);

                node = node.Parent;
            }
            return mountRoots;
        }

        /// <summary>
        /// Provides the mount point id based on a List of tree changed nodes that are mount roots. The list should be 
        /// ordered from top to leaf.
        /// </summary>
        /// <param name="parentMountRoots"> List of the tree nodes that are mount points. It has to be ordered from top parent node to child node. </param>
        /// <returns> Mount point id based on the given mount point list. </returns>
        private static MountPointId GetMountPointId(Stack<TreeChangedNode> parentMountRoots)
        {
            // Must always start from the workspace root, because it can be a changed node. If that happens and it is a move operation,
            // the parents move operation is converted to a changed node by the server, so the workspace root would be returned.
            MountPointId currentMountPointId = MountPointId.WORKSPACE_ROOT;
            // An empty stack leaves the workspace root id. For example, the stack [transformed T,
            // xlink X] popped T then X gives BuildForXlink(X.GUID, T.TransformedMountId).
            while (parentMountRoots.Count > 0)
            {
                TreeChangedNode mountPoint = parentMountRoots.Pop();
                if (mountPoint.IsTransformed)
                {
                    // A transformed id replaces everything built so far, which is why the walk
                    // stops at the first transformed node.
                    currentMountPointId = mountPoint.TransformedMountId;
                }
                else
                    currentMountPointId = MountPointId.BuildForXlink(mountPoint.Xlink.GUID, currentMountPointId);
            }
            return currentMountPointId;
        }
    }
}
