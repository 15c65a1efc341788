/*
 * Walks a tree of pending workspace changes and sorts each relevant node into the Added, Deleted,
 * Changed or Moved list of a CheckinDifferencesTree, with one such tree per mount point. The
 * public entry creates the root tree for the given mount, and the recursive overload visits nodes
 * depth-first. It calls AddDifferencesFromNode for every node and does not descend below deleted
 * nodes. At an xlink, the walk continues into a child differences tree for the xlink's mount. If
 * ConfirmedMounts already holds that mount, the walk instead records one Changed entry and skips
 * the subtree. Paths are stored relative to the mount root through GetRelativeCmPath.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using static Codice.CM.Common.Merge.Difference;
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Checkin
{
    public static class CheckinDifferencesBuilder
    {
        /// <summary>
        /// Returns null when there is no change tree, so callers must handle a null result.
        /// Otherwise the root tree is keyed to mount, and the walk starts with mount.Id as the
        /// current mount id.
        /// </summary>
        public static CheckinDifferencesTree BuildDifferences(
            MountPointWithPath mount,
            TreeChangedNode chgTree,
            WorkspaceXlinkList wkXlinks,
            ConfirmedMounts confirmedMounts)
        {
            if (chgTree == null)
                return null;

            CheckinDifferencesTree result = new CheckinDifferencesTree(mount);

            BuildDifferences(mount.Id, chgTree, wkXlinks, result, confirmedMounts);

            return result;
        }

        /// <summary>
        /// mountId and diffTree are parameters of each call, so reassigning them at an xlink only
        /// affects that node's descendants, not the siblings iterated by the caller's loop.
        /// </summary>
        static void BuildDifferences(
            MountPointId mountId,
            TreeChangedNode chgNode,
            WorkspaceXlinkList wkXlinks,
            CheckinDifferencesTree diffTree,
            ConfirmedMounts confirmedMounts)
        {
            // The node itself is recorded before the deleted check, so a deleted node still yields
            // its Deleted entry while its children are never visited.
            AddDifferencesFromNode(chgNode, wkXlinks, diffTree);

            if (chgNode.Deleted)
                return;

            if (chgNode.Xlinked)
            {
                // Nested xlinks compose ids: the xlink GUID is combined with the enclosing mount
                // id, so the same xlink GUID yields different ids under different parent mounts.
                mountId = MountPointId.BuildForXlink(
                    chgNode.Xlink.GUID, mountId);

                // An already confirmed mount is not rebuilt. The xlink becomes a single Changed
                // entry in the current tree, and the return skips all of its children.
                if (confirmedMounts.IsConfirmed(mountId))
                {
                    string relativeCmPath = GetRelativeCmPath(diffTree.Mount, chgNode);

                    diffTree.Changed.Add(BuildAreadyConfirmedXlinkDiff(
                        chgNode, relativeCmPath));

                    return;
                }

                // From here on, the xlink's descendants are recorded in a new child tree for the
                // xlink's mount instead of the parent tree.
                diffTree = AddXlinkDifferencesTree(chgNode, diffTree);
            }

            if (!chgNode.HasChildren)
                return;

            foreach (TreeChangedNode child in chgNode.Children)
                BuildDifferences(mountId, child, wkXlinks, diffTree, confirmedMounts);
        }

        /// <summary>
        /// Creates the child tree for an xlink and attaches it to the parent before returning it
        /// for filling. Its mount id is built from the GUID and the parent's mount id, matching the
        /// mountId computed in BuildDifferences, and its path is the xlink node's cm path.
        /// </summary>
        static CheckinDifferencesTree AddXlinkDifferencesTree(
            TreeChangedNode xlinkChg,
            CheckinDifferencesTree parentDiffTree)
        {
            MountPointWithPath mountPoint = new MountPointWithPath(
                MountPointId.BuildForXlink(
                    xlinkChg.Xlink.GUID, parentDiffTree.Mount.Id),
                xlinkChg.ClientXLink.RepSpec,
                xlinkChg.GetCmPath());

            CheckinDifferencesTree result = new CheckinDifferencesTree(mountPoint);

            parentDiffTree.Children.Add(result);

            return result;
        }

        /// <summary>
        /// Dispatches on node status. Xlinks return after at most one entry, and plain deleted or
        /// added nodes return at once. A replaced or checked-out node falls through to the copy and
        /// move checks, so one node can yield several entries.
        /// </summary>
        static void AddDifferencesFromNode(
            TreeChangedNode chg,
            WorkspaceXlinkList wkXlinks,
            CheckinDifferencesTree diffTree)
        {
            if (!IsChangedNeeded(chg, wkXlinks))
                return;

            string relativeCmPath = GetRelativeCmPath(diffTree.Mount, chg);

            // Every entry records the item id from the parent node's revision info.
            long ciParentItemId = chg.Parent.RevInfo.ItemId;
            // The protection stored in CheckinData wins. The node's own ItemFSProtection is used
            // only when CheckinData was not filled.
            int ciFsProtection = chg.CheckinData != null ?
                chg.CheckinData.ItemFSProtection : chg.ItemFSProtection;

            if (chg.Xlinked)
            {
                if (chg.Deleted)
                {
                    diffTree.Deleted.Add(
                        new DiffXlinkChanged(
                            chg.Xlink,
                            ciFsProtection,
                            relativeCmPath,
                            ciParentItemId,
                            DiffNodeStatus.Deleted));

                    return;
                }

                if (chg.Added)
                {
                    DiffXlinkChanged addChanged = new DiffXlinkChanged(
                        chg.Xlink,
                        ciFsProtection,
                        relativeCmPath,
                        ciParentItemId,
                        DiffNodeStatus.Added);

                    addChanged.SetRevisionInfo(chg.RevInfo);

                    diffTree.Added.Add(addChanged);

                    return;
                }

                // Only a normal, checked-out xlink gets past here. IsChangedNeeded has already
                // found such an xlink edited, so other statuses produce nothing.
                if (!chg.Normal || !chg.CheckedOut)
                    return;

                // The current workspace xlink, looked up by the node's cm path, is passed first,
                // and the xlink stored on the node is passed as the second one.
                diffTree.Changed.Add(
                    new DiffXlinkChanged(
                        wkXlinks.GetByPath(chg.GetCmPath()),
                        ciFsProtection,
                        relativeCmPath,
                        ciParentItemId,
                        DiffNodeStatus.Changed,
                        chg.Xlink,
                        -1));

                return;
            }

            if (chg.Deleted)
            {
                diffTree.Deleted.Add(
                    new DiffChanged(
                        chg.RevInfo,
                        ciFsProtection,
                        relativeCmPath,
                        ciParentItemId,
                        DiffNodeStatus.Deleted));

                return;
            }

            if (chg.Added)
            {
                diffTree.Added.Add(
                    new DiffChanged(
                        chg.RevInfo,
                        ciFsProtection,
                        relativeCmPath,
                        ciParentItemId,
                        DiffNodeStatus.Added));

                return;
            }

            // Replaced does not return, so a replaced node that is also checked out, copied or
            // moved gets further entries below.
            if (chg.Replaced)
            {
                diffTree.Changed.Add(
                    new DiffChanged(
                        chg.RevInfo,
                        ciFsProtection,
                        relativeCmPath,
                        ciParentItemId,
                        DiffNodeStatus.Changed,
                        chg.ReplacedRevInfo,
                        -2));
            }

            if (chg.CheckedOut)
            {
                // A checked-out directory gets no plain Changed entry; it can only be recorded
                // through the protection comparison below.
                if (!chg.IsDirectory())
                {
                    diffTree.Changed.Add(
                        new DiffChanged(
                            chg.RevInfo,
                            ciFsProtection,
                            relativeCmPath,
                            ciParentItemId,
                            DiffNodeStatus.Changed));
                }

                // The value compared comes from ReplacedFsProtection when IsReplacedFsProtection
                // is set, else from ItemFSProtection. Example: CheckinData protection 1,
                // ItemFSProtection 0 and no replaced protection differ, so an extra Changed entry
                // carries 1 and 0.
                int ciFsProtecctionForDirChanged =
                    chg.IsReplacedFsProtection ? chg.ReplacedFsProtection : chg.ItemFSProtection;

                //do read only changes only checkouts
                if (ciFsProtection != ciFsProtecctionForDirChanged)
                {
                    diffTree.Changed.Add(
                        new DiffChanged(
                            chg.RevInfo,
                            ciFsProtection,
                            relativeCmPath,
                            ciParentItemId,
                            DiffNodeStatus.Changed,
                            null,
                            ciFsProtecctionForDirChanged));
                }
            }

            // A simple copy is recorded as an addition and ends processing, so a copied node is
            // never also handled as a move destination.
            if (chg.SimpleCopied)
            {
                diffTree.Added.Add(
                    new DiffChanged(
                        chg.RevInfo,
                        ciFsProtection,
                        relativeCmPath,
                        ciParentItemId,
                        DiffNodeStatus.Added));

                return;
            }

            // Only move destinations produce a Moved entry, since IsChangedNeeded drops move
            // sources before this method does anything.
            if (!chg.MovedDst)
                return;

            // The cast relies on every MovedDst node being a TreeMovedNode. The source node
            // supplies the old path, and its parent supplies the old parent item id.
            TreeMovedNode src = ((TreeMovedNode)chg).GetSource();

            diffTree.Moved.Add(
                new DiffMoved(
                    chg.ReplacedRevInfo == null ? chg.RevInfo : chg.ReplacedRevInfo,
                    ciFsProtection,
                    GetRelativeCmPath(diffTree.Mount, src),
                    src.Parent.RevInfo.ItemId,
                    relativeCmPath,
                    ciParentItemId));

            return;
        }

        /// <summary>
        /// Move sources never contribute, because their move is recorded from the destination, and
        /// any non-normal status does contribute. A normal node must be checked out. A checked-out
        /// xlink must also be edited and a file needs nothing more. A directory needs a replaced
        /// protection or a CheckinData protection that differs from its own.
        /// </summary>
        static bool IsChangedNeeded(
            TreeChangedNode chg,
            WorkspaceXlinkList wkXlinks)
        {
            if (chg.MovedSrc)
                return false;

            if (!chg.Normal)
                return true;

            if (!chg.CheckedOut)
                return false;

            if (chg.Xlinked)
                return IsEditedXlink(chg, wkXlinks);

            if (!chg.IsDirectory())
                return true;

            if (chg.IsReplacedFsProtection)
                return true;

            // Without CheckinData, a checked-out directory with no replaced protection produces no
            // entry.
            return chg.CheckinData != null &&
                !(chg.CheckinData.ItemFSProtection == chg.ItemFSProtection);
        }

        static bool IsEditedXlink(
            TreeChangedNode chg, WorkspaceXlinkList wkXlinks)
        {
            WorkspaceXlink currentWkXlink =
                wkXlinks.GetByPath(chg.GetCmPath());

            return XlinkChangedChecker.IsChanged(chg.Xlink, currentWkXlink);
        }

        /// <summary>
        /// Prepends ancestor names until it reaches the node that IsMountPointRoot matches for this
        /// mount. Example: for node c under a/b, with the mount root above a, it builds b/c, then
        /// a/b/c, and returns /a/b/c. It returns / for the mount root itself and null when no
        /// ancestor matches.
        /// </summary>
        static string GetRelativeCmPath(
            MountPointWithPath mount, TreeChangedNode chg)
        {
            if (TreeChangedMountPointResolver.IsMountPointRoot(mount.Id, chg))
                return "/";

            TreeChangedNode auxChg = chg.Parent;
            string relativeCmPath = chg.Name;

            while (auxChg != null)
            {
                if (TreeChangedMountPointResolver.IsMountPointRoot(
                    mount.Id, auxChg))
                    return "/" + relativeCmPath;

                relativeCmPath = auxChg.Name + "/" + relativeCmPath;
                auxChg = auxChg.Parent;
            }

            return null;
        }

        /// <summary>
        /// Protection is taken straight from ItemFSProtection, without the CheckinData preference
        /// used in AddDifferencesFromNode.
        /// </summary>
        static DiffXlinkChanged BuildAreadyConfirmedXlinkDiff(
            TreeChangedNode chgNode, string cmPath)
        {
            return new DiffXlinkChanged(
                chgNode.Xlink,
                chgNode.ItemFSProtection,
                cmPath,
                chgNode.Parent.RevInfo.ItemId,
                DiffNodeStatus.Changed);
        }
    }
}
