/*
 * Walks a changed tree breadth-first and removes changes whose content turns out to match what the
 * repository already has. Each removed change is recorded through the info filler. A node counts
 * as unchanged based on its file protection, its xlink target, whether a directory still needs
 * checkout, or its content hash. For text files, the workspace's local hash is a further fallback.
 * Removing a leaf can leave its parent empty, so removal climbs upward, and the whole tree becomes
 * null when nothing is left.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.GameUI.Checkin;
using Codice.Client.Common.Tree;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.GameUI.Checkin.TreeOperations;

namespace Codice.Client.GameUI.Checkin.SameData
{
    public static class SameDataFilter
    {
        /// <summary>
        /// Returns the tree to check in, which is null when every change was filtered. Children are
        /// enqueued only after their node is processed; a node that gets removed never has
        /// children, because nodes with children are only unmarked.
        /// </summary>
        public static TreeChangedNode FilterSameData(
            TreeChangedNode chgTree,
            WorkspaceXlinkList wkXlinks,
            ISameDataInfoFiller infoFiller,
            IWorkspaceFileLocaInfoFinder wkLocalInfoFinder)
        {
            if (chgTree == null)
                return null;

            Queue<TreeChangedNode> queue = new Queue<TreeChangedNode>();
            queue.Enqueue(chgTree);

            while (queue.Count > 0)
            {
                TreeChangedNode chg = queue.Dequeue();

                if (IsSameData(chg, wkXlinks, wkLocalInfoFinder))
                    chgTree = FilterSameDataNode(chg, chgTree, infoFiller);

                if (!chg.HasChildren)
                    continue;

                foreach (TreeChangedNode child in chg.Children)
                    queue.Enqueue(child);
            }

            return chgTree;
        }

        static bool IsSameData(
            TreeChangedNode chg,
            WorkspaceXlinkList wkXlinks,
            IWorkspaceFileLocaInfoFinder wkLocalInfoFinder)
        {
            // Added nodes carry new content, and nodes that are not checked out have nothing to
            // compare, so neither kind is treated as same data.
            if (chg.Added)
                return false;

            if (!chg.CheckedOut)
                return false;

            // A protection of -1 in the check-in data means none was recorded. Any other value
            // that differs from the node's protection is a real change.
            if (chg.CheckinData != null && 
                chg.CheckinData.ItemFSProtection != -1 && 
                chg.CheckinData.ItemFSProtection != chg.ItemFSProtection)
            {
                return false;
            }

            if (chg.Xlinked)
            {
                // An xlink counts as unchanged when it matches the workspace xlink at the same
                // path. The exception is a directory that still needs checkout.
                if (chg.IsDirectory() && TreeChangedNodeOperations.NeedCheckout(chg))
                    return false;

                return !XlinkChangedChecker.IsChanged(
                    chg.Xlink, wkXlinks.GetByPath(chg.GetCmPath()));
            }

            // A negative branch id marks a shelve revision, which is always treated as changed.
            if (IsShelveRevision(chg.RevInfo))
                return false;

            if (chg.IsDirectory())
                return !TreeChangedNodeOperations.NeedCheckout(chg);

            // Without a hash for the content being checked in, nothing can be compared.
            if (chg.CheckinData.Hash == null)
                return false;

            if (chg.RevInfo.Hash == chg.CheckinData.Hash)
                return true;

            // Only text files get a second check against the hash of the local workspace file,
            // used when the revision hash differs from the check-in hash.
            if (chg.RevInfo.Type != EnumRevisionType.enTextFile)
                return false;

            if (wkLocalInfoFinder == null)
                return false;

            FileLocalInfo localInfo = wkLocalInfoFinder.GetWkFileLocalInfo(chg);
            if (localInfo == null)
                return false;

            return localInfo.Hash == chg.CheckinData.Hash;
        }

        static TreeChangedNode FilterSameDataNode(
            TreeChangedNode chg,
            TreeChangedNode chgTree,
            ISameDataInfoFiller infoFiller)
        {
            // Non-normal nodes, such as moved or copied ones, stay in the tree and only lose the
            // checked-out flag.
            if (!chg.Normal)
            {
                chg.CheckedOut = false;
                return chgTree;
            }

            MountPointId mountId = TreeChangedMountPointResolver.GetMountPointId(chg);

            while (chg != null)
            {
                if (!chg.Normal)
                    return chgTree;

                // A node with children is never removed. It is unmarked unless it is checked out
                // and still needs checkout, and the upward climb stops here.
                if (chg.HasChildren)
                {
                    if (chg.CheckedOut && TreeChangedNodeOperations.NeedCheckout(chg))
                        return chgTree;

                    chg.CheckedOut = false;
                    return chgTree;
                }

                // The leaf is recorded under its mount. If the leaf is the tree root, the whole
                // tree is gone and null is returned.
                infoFiller.AddFilteredChange(mountId, chg.RevInfo.ItemId, chg);

                if (chg == chgTree)
                    return null;

                // An xlink node is also recorded in the parent mount, keyed by the xlink GUID. The
                // ancestors above it are then recorded under that parent mount.
                if (chg.Xlinked)
                {
                    mountId = mountId.Parent;

                    infoFiller.AddFilteredChange(
                        mountId, chg.ClientXLink.GUID, chg);
                }

                // After the node is detached, the loop continues with its parent, which may now be
                // a childless normal node and be removed as well.
                TreeChangedNode parent = chg.Parent;

                parent.RemoveChild(chg);

                chg = parent;
            }
            return null;
        }

        static bool IsShelveRevision(RevisionInfo revInfo)
        {
            return revInfo.BranchId < 0;
        }
    }
}
