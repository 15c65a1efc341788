/*
 * Recursively expands xlinks through a node adapter. For each xlink node it resolves the target,
 * loads the target tree and expands that tree's own xlinks first. It then records the target
 * changeset on the xlink, copies the target root's revision onto the node and grafts the root's
 * children under it. Every xlink visited, nested ones included, appends one XlinkInfo to
 * resolvedXlinks. Nested entries come before their parent's entry, and failures are recorded there
 * instead of thrown.
 */
using System.Collections.Generic;

using Codice.CM.Common.Tree;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Trees;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands.Mount;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.HeadTree
{
    internal static class XlinksExpander
    {
        internal static void ExpandXlinks<T>(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            IList<T> xlinkNodes,
            BranchInfo rootBranch, BranchInfo branch,
            INodeAdapter<T> adapter,
            IList<XlinkInfo> resolvedXlinks) where T : class
        {
            foreach (T xlinkNode in xlinkNodes)
            {
                XlinkInfo xlinkInfo = new XlinkInfo();

                xlinkInfo.Xlink = adapter.GetXlink(xlinkNode);
                // The mount id chains onto the parent mount id, so the same xlink reached through
                // different parents gets distinct mounts.
                xlinkInfo.MountId = MountPointId.BuildForXlink(xlinkInfo.Xlink.GUID, mountId);

                // Any exception marks this xlink with ChangesetId -1 and stores the error, and the
                // loop moves on to the next xlink. Entries already added for nested xlinks stay in
                // the list.
                try
                {
                    ExpandXlink(wkInfo,
                        xlinkInfo.MountId,
                        xlinkNode, rootBranch, branch,
                        adapter,
                        resolvedXlinks);
                }
                catch (System.Exception ex)
                {
                    xlinkInfo.Xlink.ChangesetId = -1;
                    xlinkInfo.ResolutionError = ex;
                }

                resolvedXlinks.Add(xlinkInfo);
            }
        }

        static void ExpandXlink<T>(
            WorkspaceInfo wkInfo,
            MountPointId xlinkMountId,
            T xlinkNode, BranchInfo rootBranch, BranchInfo parentBranch,
            INodeAdapter<T> adapter,
            IList<XlinkInfo> resolvedXlinks) where T : class
        {
            ClientXlink xlink = adapter.GetXlink(xlinkNode);

            TargetInfo targetInfo = TargetSolver.GetXlinkTargetInfo(xlink, rootBranch, parentBranch);

            // The xlink's Root is used as the root path, so a partial xlink loads only that
            // subtree of the target.
            MountTreeContent<T> target = adapter.GetTargetContent(
                wkInfo, xlinkNode, xlinkMountId, targetInfo.Repository, targetInfo.Changeset, xlink.Root);

            if (target == null)
                throw new CmException("CHANGESET_DOESNTEXIST",
                    string.Format("{0}@{1}", targetInfo.Changeset, xlink.RepSpec));

            // Nested xlinks receive the target branch as their parent branch. Under a read-only
            // xlink that branch is null, so nested xlinks keep their fixed changesets.
            ExpandXlinks(wkInfo,
                xlinkMountId, target.XlinkNodes,
                rootBranch, targetInfo.Branch,
                adapter,
                resolvedXlinks);

            XlinkChangesetUpdater.UpdateXlinkTargetCset(xlink, targetInfo.Changeset);

            adapter.UpdateXlinkRootRevision(xlinkNode, adapter.GetRevision(target.Tree));

            if (!adapter.HasChildren(target.Tree))
                return;

            // Only the children of the target root are grafted; the xlink node stands in for the
            // root itself.
            foreach (T child in adapter.GetChildren(target.Tree))
                adapter.AddChild(xlinkNode, child);
        }
    }
}
