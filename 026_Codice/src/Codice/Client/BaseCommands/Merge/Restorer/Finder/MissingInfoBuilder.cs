/*
 * Turns the combined merge tree into one MountMissingInfo per mount, keyed by mount id. Build
 * seeds the entry for the base mount and maps its CM mount path to a workspace path. WalkTree then
 * recurses over every node. Moved items take their path and parent item id from the moved finder,
 * and deleted items are recorded along with their whole subtree. Cloaked paths are recorded as
 * missing items. An xlink node switches the walk to the entry for its own mount; that entry is
 * created on first use and reused afterwards. A builder lives for one Build call, and its
 * dictionary is the result.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge.Restorer.Finder
{
    public class MissingInfoBuilder
    {
        /// <summary>
        /// Static entry point; the private instance only carries the finders and the growing
        /// dictionary through the recursion.
        /// </summary>
        public static Dictionary<MountPointId, MountMissingInfo> Build(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            TreeNode involvedTree,
            ICloakedFilter wkCloakedFilter,
            IMovedFinder mvFinder,
            ITransformerDeleteFinder delFinder)
        {
            MissingInfoBuilder builder = new MissingInfoBuilder(
                wkInfo, wkCloakedFilter, mvFinder, delFinder);

            MountMissingInfo baseMouteInfo = new MountMissingInfo(
                mount, involvedTree.RevInfo);

            builder.mMissingInfo[mount.Id] = baseMouteInfo;

            string basePath = WorkspacePath.GetWorkspacePathFromCmPath(
                wkInfo.ClientPath, mount.MountPath, Path.DirectorySeparatorChar);

            // The root has no parent item id, so null is passed.
            builder.WalkTree(involvedTree, basePath, null, baseMouteInfo);

            return builder.mMissingInfo;
        }

        void WalkTree(
            TreeNode node,
            string path,
            object parentItemId,
            MountMissingInfo missingInfo)
        {
            MovedInfo mvInfo;
            // Moves are looked up per mount and item id. A hit replaces both the path and the
            // parent item id, and children inherit the new path through Path.Combine. Example:
            // with a moved item's CmPath of /src/new, its child a.cs is walked at the workspace
            // path for /src/new plus a.cs.
            if (mMvFinder.TryGetMovedInfo(missingInfo.Mount.Id, node.ItemId, out mvInfo))
            {
                path = WorkspacePath.GetWorkspacePathFromCmPath(
                    mWkInfo.ClientPath, mvInfo.CmPath, Path.DirectorySeparatorChar);

                parentItemId = mvInfo.ParentItemId;
            }

            // This check comes after the move adjustment, so a deleted item is recorded at its
            // moved path. The normal walk stops here because AddDeleteSubTree records every
            // descendant.
            if (mDelFinder.IsDeleted(missingInfo.Mount.Id, node.ItemId))
            {
                AddDeleteSubTree(node, path, parentItemId, missingInfo);
                return;
            }

            bool bIsXlinkNode = XlinkTreeNode.IsXlinkNode(node);

            // An xlink's children belong to the xlinked mount's entry; any other node keeps the
            // current mount's entry.
            MountMissingInfo nodeMountMissingInfo = bIsXlinkNode ?
                BuildMissingInfo((XlinkTreeNode)node, path, missingInfo.Mount) : missingInfo;

            // A cloaked item is recorded in the current mount. For an xlink it is recorded again
            // in its own mount, as a plain node with a null parent. The walk still continues into
            // the children afterwards.
            if (mWkCloakedFilter.IsCloaked(path))
            {
                missingInfo.AddMissingItemInfo(new MissingItemInfo(node, path, parentItemId));

                if (bIsXlinkNode)
                {
                    // From here on, node is the converted plain node, so the child loop below
                    // reads the children it shares with the xlink.
                    node = ConvertToNormalNode((XlinkTreeNode)node);
                    nodeMountMissingInfo.AddMissingItemInfo(new MissingItemInfo(node, path, null));
                }
            }

            if (!node.HasChildren)
                return;

            // Children of an xlink get their parent id from its RevInfo, which
            // InvolvedTreeProvider sets from the target tree root. Children of other nodes get the
            // node's own ItemId.
            object nodeParentItemId = bIsXlinkNode ? node.RevInfo.ItemId : node.ItemId;

            foreach (TreeNode childNode in node.Children)
                WalkTree(childNode, Path.Combine(path, childNode.Name), nodeParentItemId, nodeMountMissingInfo);
        }

        /// <summary>
        /// Returns the existing entry when this xlink's mount id was seen before, so each mount has
        /// one entry. Otherwise it creates one with a repository spec from XlinkResolver and a CM
        /// path derived from the workspace path.
        /// </summary>
        MountMissingInfo BuildMissingInfo(
            XlinkTreeNode xlinkNode,
            string path,
            MountPointWithPath parentMount)
        {
            MountPointId xlinkMountId = MountPointId.BuildForXlink(
                xlinkNode.Xlink.GUID, parentMount.Id);

            MountMissingInfo mountMissingInfo;
            if (mMissingInfo.TryGetValue(xlinkMountId, out mountMissingInfo))
                return mountMissingInfo;

            MountPointWithPath xlinkMount = new MountPointWithPath(
                xlinkMountId,
                XlinkResolver.Get().GetValidRepositorySpec(xlinkNode.Xlink, parentMount.RepSpec),
                WorkspacePath.ClientToCM(path, mWkInfo.ClientPath));

            mountMissingInfo = new MountMissingInfo(xlinkMount, xlinkNode.RevInfo);
            mMissingInfo[xlinkMountId] = mountMissingInfo;
            return mountMissingInfo;
        }

        TreeNode ConvertToNormalNode(XlinkTreeNode xlinkNode)
        {
            // The node has an empty name and keeps the xlink's RevInfo and protection. The same
            // child objects are added, not copies.
            TreeNode result = new TreeNode(string.Empty, xlinkNode.RevInfo, xlinkNode.ItemFSProtection);

            if (!xlinkNode.HasChildren)
                return result;

            foreach (TreeNode node in xlinkNode.Children)
                result.AddChildWithoutChecks(node);

            return result;
        }

        /// <summary>
        /// Records the node and all its descendants without cloak or move lookups. An xlink is
        /// recorded in the current mount and again, as a plain node, in its own mount. Its
        /// descendants then go to that mount's entry.
        /// </summary>
        void AddDeleteSubTree(
            TreeNode node,
            string path,
            object parentItemId,
            MountMissingInfo missingInfo)
        {
            missingInfo.AddMissingItemInfo(new MissingItemInfo(node, path, parentItemId));

            if (XlinkTreeNode.IsXlinkNode(node))
            {
                XlinkTreeNode xlinkNode = (XlinkTreeNode)node;

                node = ConvertToNormalNode(xlinkNode);
                missingInfo = BuildMissingInfo(xlinkNode, path, missingInfo.Mount);
                missingInfo.AddMissingItemInfo(new MissingItemInfo(node, path, null));
            }

            if (!node.HasChildren)
                return;

            foreach (TreeNode childNode in node.Children)
                AddDeleteSubTree(childNode, Path.Combine(path, childNode.Name), node.ItemId, missingInfo);
        }

        MissingInfoBuilder(
            WorkspaceInfo wkInfo,
            ICloakedFilter wkCloakedFilter,
            IMovedFinder mvFinder,
            ITransformerDeleteFinder delFinder)
        {
            mWkInfo = wkInfo;
            mWkCloakedFilter = wkCloakedFilter;
            mMvFinder = mvFinder;
            mDelFinder = delFinder;
        }

        /// <summary>
        /// Shared by every recursive call. It gets one entry per mount id: the base mount plus each
        /// xlinked mount reached.
        /// </summary>
        Dictionary<MountPointId, MountMissingInfo> mMissingInfo = new Dictionary<MountPointId, MountMissingInfo>();
        WorkspaceInfo mWkInfo;
        ICloakedFilter mWkCloakedFilter;
        IMovedFinder mMvFinder;
        ITransformerDeleteFinder mDelFinder;
    }
}
