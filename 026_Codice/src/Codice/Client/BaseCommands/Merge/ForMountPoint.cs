/*
 * Extracts the part of the workspace changes tree that belongs to one mount point. That is the
 * whole tree for the root mount, or the subtree at the xlink's path for an xlink mount. When the
 * workspace has xlinks, it works on a cloned tree in which each nested xlink subtree is cut down
 * to a single childless node. Each such node keeps the child's name and status, so changes inside
 * an xlink do not appear under the parent mount.
 */
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using static Codice.CM.Common.Merge.ConflictPath;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge
{
    public static class ForMountPoint
    {
        /// <summary>
        /// Returns null for a mount that is not on the workspace, for a missing changes tree, or
        /// when the xlink's path has no node in the tree.
        /// </summary>
        public static ChangedNode GetWkChanges(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            TreeChangedNode chgTree,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            if (!mount.Id.IsOnWorkspace())
                return null;

            if (chgTree == null)
                return null;

            WorkspaceXlinkList xlinks = wkTreeHandler.GetWorkspaceXlinks(wkInfo);
            chgTree = GetSubChangesTree(mount.Id, chgTree, xlinks);

            if (chgTree == null)
                return null;

            if (!xlinks.IsEmpty())
            {
                // The cut-down below is done on what the cloner returns rather than on the
                // caller's chgTree.
                chgTree = TreeChangedNodeCloner.CloneTree(chgTree);
                ProcessXlinkChanges(chgTree, xlinks);
            }

            return chgTree;
        }

        /// <summary>
        /// The same, for the workspace's current changes tree as the handler gives it.
        /// </summary>
        public static ChangedNode GetWkChanges(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            IWorkspaceTreeHandler wkTreeHandler)
        {
            // Skips fetching the changes tree for mounts that are not on the workspace.
            if (!mount.Id.IsOnWorkspace())
                return null;

            return GetWkChanges(
                wkInfo, mount, wkTreeHandler.GetChangesTree(wkInfo), wkTreeHandler);
        }

        /// <summary>
        /// For a non-root mount, the mount id is looked up among the workspace xlinks. An unknown
        /// id gives null.
        /// </summary>
        static TreeChangedNode GetSubChangesTree(
            MountPointId mountId,
            TreeChangedNode chgTree,
            WorkspaceXlinkList xlinks)
        {
            if (mountId.IsRoot)
                return chgTree;

            WorkspaceXlink xlink = xlinks.GetById(mountId);
            if (xlink == null)
                return null;

            return TreeWalker.GetNodeForPath(
                xlink.Path, chgTree) as TreeChangedNode;
        }

        static void ProcessXlinkChanges(
            TreeChangedNode chgTree, WorkspaceXlinkList xlinks)
        {
            // When the subtree root is itself the xlinked node, its name and xlink are cleared so
            // that it acts as the root of the mount.
            if (chgTree.Xlinked)
            {
                chgTree.Name = string.Empty;
                chgTree.Xlink = null;
            }

            CutXlinkSubTrees(chgTree, xlinks);
        }

        static void CutXlinkSubTrees(
            TreeChangedNode chgNode, WorkspaceXlinkList xlinks)
        {
            if (!chgNode.HasChildren)
                return;

            // Walks children from the end because a replaced child is removed at index i and
            // appended at the end. The appended node lies beyond the indices still to be visited,
            // so it is not processed again.
            for (int i = chgNode.ChildrenCount - 1; i >= 0; i--)
            {
                TreeChangedNode childNode = chgNode.GetChild(i) as TreeChangedNode;
                // Deleted or moved-away xlinked children are rebuilt from their own ClientXLink.
                // Other deleted or moved children are walked recursively.
                if (childNode.Deleted || childNode.MovedSrc)
                {
                    if (childNode.Xlinked)
                    {
                        chgNode.RemoveChildAt(i);
                        chgNode.AddChild(CreateXlinkChild(
                            childNode, childNode.ClientXLink));
                    }
                    else
                    {
                        CutXlinkSubTrees(childNode, xlinks);
                    }
                    continue;
                }

                if (!childNode.Xlinked)
                {
                    CutXlinkSubTrees(childNode, xlinks);
                    continue;
                }

                // A present xlinked child is replaced using the workspace's xlink found by its cm
                // path, which drops the changes beneath it.
                ClientXlink xlink = xlinks.GetByPath(childNode.GetCmPath());
                chgNode.RemoveChildAt(i);
                chgNode.AddChild(CreateXlinkChild(childNode, xlink));
            }
        }

        static TreeChangedNode CreateXlinkChild(
            TreeChangedNode child, ClientXlink xlink)
        {
            // If the cut subtree had changes but the xlink target itself is unchanged, a cloned
            // xlink is pointed at the pending-changes changeset with id -1, so the node still
            // signals pending content. The clone leaves the original xlink object unchanged.
            if (child.HasChildren &&
                !XlinkChangedChecker.IsTargetChanged(child.ClientXLink, xlink))
            {
                xlink = xlink.CloneClientXlink();
                xlink.ChangesetGuid = Xlink.PENDING_CHANGES_CSET;
                xlink.ChangesetId = -1;
            }

            return new TreeChangedNode(xlink)
            {
                Name = child.Name,
                Status = child.Status
            };
        }
    }
}
