/*
 * Builds the check-in tree for a workspace by splitting the changed-node tree at writable xlinks.
 * The root CheckinTree wraps the workspace root mount, the head changed tree and the working
 * branch. A breadth-first walk then visits changed nodes, skipping moved-away sources and not
 * descending into deleted nodes. Each writable, non-deleted xlink with children whose mount is not
 * already confirmed becomes a child CheckinTree. That child gets its own mount, repository, head
 * changeset and expanded branch, and the xlink's node subtree is moved into it. In the parent tree
 * the node is replaced by a new host node. Each child tree is then walked the same way, so nested
 * xlinks form nested CheckinTrees.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Checkin
{
    public static class CheckinTreeBuilder
    {
        public static CheckinTree BuildCheckinTree(
            RepositorySpec repSpec,
            BranchInfo workingBranch,
            long headCset,
            TreeChangedNode headChgTree,
            ConfirmedMounts confirmedMounts,
            ILocalCmPathResolver localPathResolver,
            WorkspaceXlinkList xlinks)
        {
            CheckinTree ciTree = BuildRootCiTree(
                repSpec,
                workingBranch,
                headCset,
                headChgTree);

            // As trees are splitted the operation is not recursive but iterative from each level
            SplitXlinkTrees(ciTree, ciTree.BrInfo, confirmedMounts, localPathResolver, xlinks);
            return ciTree;
        }

        static CheckinTree BuildRootCiTree(
            RepositorySpec repSpec,
            BranchInfo workingBranch,
            long headCset,
            TreeChangedNode headChgTree)
        {
            return new CheckinTree
            {
                Mount = MountPointWithPath.BuildWorkspaceRootMountPoint(repSpec),
                HeadChgTree = headChgTree,
                HeadChangeset = headCset,
                RepInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec),
                BrInfo = workingBranch,
            };
        }

        /// <summary>
        /// Nodes with MovedSrc set are skipped along with their children. Xlinked nodes are handed
        /// to SplitXlinkTree and not walked here. Deleted and leaf nodes end their branch of the
        /// walk.
        /// </summary>
        static void SplitXlinkTrees(
            CheckinTree ciTree,
            BranchInfo rootBrInfo,
            ConfirmedMounts confirmedMounts,
            ILocalCmPathResolver localPathResolver,
            WorkspaceXlinkList xlinks)
        {
            if (ciTree.HeadChgTree == null)
                return;

            Queue<TreeChangedNode> pending = new Queue<TreeChangedNode>();
            pending.Enqueue(ciTree.HeadChgTree);

            while (pending.Count > 0)
            {
                TreeChangedNode chg = pending.Dequeue();

                if (chg.MovedSrc)
                    continue;

                if (chg.Xlinked)
                {
                    SplitXlinkTree(
                        chg, ciTree, rootBrInfo, confirmedMounts, localPathResolver, xlinks);
                    continue;
                }

                if (chg.Deleted)
                    continue;

                if (!chg.HasChildren)
                    continue;

                // A node's children are enqueued before any of them is split, so the host node
                // that SplitXlinkTree adds to this parent is not visited.
                foreach (TreeChangedNode child in chg.Children)
                    pending.Enqueue(child);
            }
        }

        static void SplitXlinkTree(
            TreeChangedNode chg,
            CheckinTree parentCiTree,
            BranchInfo rootBrInfo,
            ConfirmedMounts confirmedMounts,
            ILocalCmPathResolver localPathResolver,
            WorkspaceXlinkList xlinks)
        {
            MountPointId xlinkMountId = MountPointId.BuildForXlink(
                chg.ClientXLink.GUID, parentCiTree.Mount.Id);

            // A confirmed xlink mount keeps only the node itself: its revision and children are
            // dropped so nothing below it is checked in from this tree.
            if (confirmedMounts.IsConfirmed(xlinkMountId))
            {
                SetUpAlreadyConfirmedXlink(chg);
                return;
            }

            // Read-only, deleted or childless xlinks are trimmed the same way. An added one also
            // takes its Xlink from the workspace list by mount id.
            if (!chg.Xlink.Writable || chg.Deleted || !chg.HasChildren)
            {
                chg.RevInfo = null;
                chg.ClearChildren();
                if (chg.Added)
                    chg.Xlink = xlinks.GetById(xlinkMountId);
                return;
            }

            CheckinTree xlinkCiTree = new CheckinTree();

            if (parentCiTree.Children == null)
                parentCiTree.Children = new List<CheckinTree>();

            parentCiTree.Children.Add(xlinkCiTree);

            string cmPath = localPathResolver.GetItemCmPath(
                parentCiTree.Mount.Id, chg.ClientXLink.GUID);

            xlinkCiTree.Mount = new MountPointWithPath(
                xlinkMountId, chg.ClientXLink.RepSpec, cmPath);
            xlinkCiTree.HeadChangeset = chg.ClientXLink.ChangesetId;
            xlinkCiTree.RepInfo = RepositorySpecResolverProvider.Get().
                GetRepInfo(chg.ClientXLink.RepSpec);
            // Shelve trees get no branch; otherwise the branch comes from xlink expansion against
            // the parent tree's branch.
            xlinkCiTree.BrInfo = parentCiTree.IsShelve ? null : GetXlinkBranchInfo(
                chg, rootBrInfo, parentCiTree.BrInfo);
            // Note: xlinkCiTree will be adopting "chg", we temporarily create a new node that will "host" the partial tree
            TreeChangedNode parent = chg.Parent;
            TreeChangedNode chgTreeXlinkNode = BuildXlinkNode(chg);

            parent.RemoveChild(chg);
            parent.AddChild(chgTreeXlinkNode);

            // chg now serves as the root of the xlinked tree, so it loses its name, its xlink and
            // its change status.
            chg.Name = string.Empty;
            chg.Xlink = null;
            chg.Status = TreeNodeStatus.Normal;

            xlinkCiTree.XlinkNode = chgTreeXlinkNode;
            xlinkCiTree.HeadChgTree = chg;

            // Walks the new child tree from chg so xlinks nested inside this one are split too.
            SplitXlinkTrees(xlinkCiTree, rootBrInfo, confirmedMounts, localPathResolver, xlinks);
        }

        static void SetUpAlreadyConfirmedXlink(TreeChangedNode chg)
        {
            chg.RevInfo = null;
            chg.ClearChildren();
        }

        /// <summary>
        /// The host node carries the same client xlink, name, status and checked-out flag, with
        /// fresh check-in data.
        /// </summary>
        static TreeChangedNode BuildXlinkNode(TreeChangedNode chg)
        {
            return new TreeChangedNode(chg.ClientXLink)
            {
                Name = chg.Name,
                Status = chg.Status,
                CheckinData = new CheckinItemData(),
                CheckedOut = chg.CheckedOut,
            };
        }

        /// <summary>
        /// Passes an empty cm path and allows branch expansion. Any rule produced is written into
        /// this node's client xlink through XlinkRulesUpdater.
        /// </summary>
        static BranchInfo GetXlinkBranchInfo(
            TreeChangedNode chgNode, BranchInfo rootBrInfo, BranchInfo parentBrInfo)
        {
            XlinkRulesUpdater rulesUpdater = new XlinkRulesUpdater(chgNode);

            return ClientXlinkBranchExpander.GetXlinkExpansionBranchInfo(
                string.Empty, chgNode.ClientXLink, rootBrInfo,
                parentBrInfo, true, rulesUpdater);
        }

        /// <summary>
        /// Maps a mount id and item id to the cm path used for the xlink's child mount.
        /// </summary>
        public interface ILocalCmPathResolver
        {
            string GetItemCmPath(MountPointId mountId, object itemId);
        }
    }
}
