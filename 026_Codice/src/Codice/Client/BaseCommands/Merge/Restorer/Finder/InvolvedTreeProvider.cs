/*
 * Builds one server tree for a merge: the base mount's loaded changeset tree, with the content of
 * involved xlinked mounts grafted in. GetTreeForInvolvedMounts loads the tree for the first mount.
 * When more mounts are listed, ExplodeInvolvedMounts walks xlinks breadth-first, mount by mount.
 * Every xlink found is converted to its client form and given the RevInfo of its target tree. Only
 * xlinks whose derived mount id is in the involved list get their target's children copied in and
 * are searched for nested xlinks. The base tree is changed in place and returned.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge.Restorer.Finder
{
    public class InvolvedTreeProvider
    {
        public InvolvedTreeProvider(WorkspaceInfo wkInfo, IWorkspaceLoadedChangesetFinder loadedCsetFinder)
        {
            mWkInfo = wkInfo;
            mLoadedCsetFinder = loadedCsetFinder;
        }

        /// <summary>
        /// The first entry is the base mount, so the list must hold at least one entry. With
        /// exactly one entry the base tree is returned without any xlink processing.
        /// </summary>
        public TreeNode GetTreeForInvolvedMounts(IList<MountPointWithPath> involvedMounts)
        {
            TreeNode baseTree = GetBaseTree(involvedMounts[0]);

            if (involvedMounts.Count > 1)
                ExplodeInvolvedMounts(involvedMounts[0], baseTree, involvedMounts);

            return baseTree;
        }

        TreeNode GetBaseTree(MountPointWithPath mount)
        {
            // A result of -1 means no changeset could be found for this mount, and loading stops
            // with CmClientException.
            long csetId = mLoadedCsetFinder.GetLoadedChangeset(mWkInfo, mount);

            if (csetId == -1)
            {
                throw new CmClientException(
                    "CSET_TREE_CANNOT_BE_LOADED",
                        String.Format("{0}@{1}", csetId, mount.RepSpec));
            }

            // The base tree is always fetched recursively because its whole content is searched
            // for xlinks and later walked.
            return GetServerTree(mount.RepSpec, csetId, true);
        }

        void ExplodeInvolvedMounts(
            MountPointWithPath mount,
            TreeNode node,
            IList<MountPointWithPath> involvedMounts)
        {
            // Seeds the queue with the base mount paired with every xlink node found in the base
            // tree.
            var rootMount = new MountInfo();
            rootMount.Mount = mount.Mount;
            rootMount.Xlinks = GetXlinks(node);

            // Each queued entry is a mount whose xlink nodes still need their target trees loaded.
            // Mounts are added only when they are involved and contain xlinks, so the loop ends
            // once no involved mount has any xlinks left to process.
            var processingQueue = new Queue<MountInfo>();
            processingQueue.Enqueue(rootMount);

            while (processingQueue.Count > 0)
            {
                rootMount = processingQueue.Dequeue();

                foreach (var xlinkNode in rootMount.Xlinks)
                {
                    // The xlink is converted relative to the repository of the mount that contains
                    // it. The node is then updated before the mount id is built from the converted
                    // GUID.
                    var clientXlink = XlinkResolver.Get().ConvertXlinkToClientXlink(
                        xlinkNode.Xlink, rootMount.Mount.RepSpec);

                    xlinkNode.UpdateXlink(clientXlink);

                    // The id combines the xlink GUID with the parent mount's id. The same xlink
                    // under two different parents therefore gives two ids, and matching against
                    // involvedMounts relies on this scheme.
                    MountPointId xlinkMountId = MountPointId.BuildForXlink(
                        clientXlink.GUID, rootMount.Mount.Id);

                    // Xlinks outside the involved mounts are still fetched, but only
                    // non-recursively, since only their RevInfo is needed.
                    bool bIsContentNeeded = IsXlinkContentNeeded(xlinkMountId, involvedMounts);

                    TreeNode xlinkServerTree = GetServerTree(
                        clientXlink.RepSpec,
                        clientXlink.ChangesetId,
                        bIsContentNeeded);

                    // Every processed xlink node takes the RevInfo of its target tree root,
                    // whether or not its content is copied.
                    xlinkNode.RevInfo = xlinkServerTree.RevInfo;

                    if (!bIsContentNeeded)
                        continue;

                    // Grafts the target tree's children under the xlink node, so the returned tree
                    // holds that mount's content in place.
                    CopyChildren(xlinkServerTree, xlinkNode);

                    var newMount = new MountInfo();

                    newMount.Mount = new MountPoint(xlinkMountId, clientXlink.RepSpec);
                    newMount.Xlinks = GetXlinks(xlinkServerTree);

                    // An involved mount with no nested xlinks has nothing left to process and is
                    // not queued.
                    if (newMount.Xlinks.Count == 0)
                        continue;

                    processingQueue.Enqueue(newMount);
                }
            }
        }

        /// <summary>
        /// Linear scan using Equals on mount ids. It returns true on the first match, and false
        /// when the list holds no match.
        /// </summary>
        bool IsXlinkContentNeeded(
            MountPointId xlinkMountId,
            IList<MountPointWithPath> involvedMounts)
        {
            foreach (var involvedMount in involvedMounts)
            {
                if (xlinkMountId.Equals(involvedMount.Id))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A queue entry: the mount point plus the xlink nodes found in that mount's tree.
        /// </summary>
        class MountInfo
        {
            internal MountPoint Mount;
            internal IList<XlinkTreeNode> Xlinks;
        }

        void CopyChildren(TreeNode xlinkTree, XlinkTreeNode xlinkNode)
        {
            if (!xlinkTree.HasChildren)
                return;

            foreach (TreeNode child in xlinkTree.Children)
                xlinkNode.AddChildWithoutChecks(child);
        }

        /// <summary>
        /// Collects xlink nodes breadth-first and does not descend into them, so xlinks nested
        /// inside xlinked content are found only when that mount is processed. The root itself is
        /// never tested, and a childless tree gives an empty list.
        /// </summary>
        IList<XlinkTreeNode> GetXlinks(TreeNode tree)
        {
            IList<XlinkTreeNode> xlinks = new List<XlinkTreeNode>();

            if (!tree.HasChildren)
                return xlinks;

            var processingQueue = new Queue<TreeNode>();
            processingQueue.Enqueue(tree);

            while (processingQueue.Count > 0)
            {
                TreeNode node = processingQueue.Dequeue();

                if (!node.HasChildren)
                    continue;

                foreach (TreeNode childNode in node.Children)
                {
                    if (XlinkTreeNode.IsXlinkNode(childNode))
                    {
                        xlinks.Add((XlinkTreeNode)childNode);
                        continue;
                    }

                    processingQueue.Enqueue(childNode);
                }
            }

            return xlinks;
        }

        /// <summary>
        /// Fetches the changeset tree from the root path "/" on the server of repSpec. A null reply
        /// or null Data raises CmClientException.
        /// </summary>
        TreeNode GetServerTree(
            RepositorySpec repSpec,
            long csetId,
            bool bRecursive)
        {
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            TreeOptions options = TreeOptions.None;

            if (bRecursive)
                options = TreeOptions.Recursive;

            // Added on top of either choice above, so recursive and non-recursive fetches both
            // carry this option.
            options |= TreeOptions.DontAllowPrune;

            SerializedTreeNode serializedTree =
                CmConnection.Get().GetItemHandler(repSpec.Server).GetChangesetTree(
                    repInfo.Id, csetId, "/", options);

            if (serializedTree == null || serializedTree.Data == null)
            {
                throw new CmClientException(
                    "CSET_TREE_CANNOT_BE_LOADED",
                        String.Format("{0}@{1}", csetId, repSpec));
            }

            return serializedTree.Data;
        }

        WorkspaceInfo mWkInfo;
        IWorkspaceLoadedChangesetFinder mLoadedCsetFinder;
    }
}
