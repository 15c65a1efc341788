/*
 * Records the directory items that were loaded from the head into the workspace data for every
 * mount that has them, plus each ancestor mount on the way up. Both entry points share one
 * selection step: take the mounts with reused directories, add their missing ancestors, resolve
 * them to mounts with paths, sort by path and reverse. The workspace-wide entry point runs in its
 * own workspace transaction. The per-mount entry point reuses the caller's transaction and
 * `ResultUpdater`, and it only touches mounts nested below the given one.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;

using Codice.Client.Common;
using Codice.Client.Common.GameUI.Checkin;

using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.Tree.GameUI.Checkin;

namespace Codice.Client.GameUI.Checkin
{
    //When directories get loaded from the head, the new items need to be saved in the database
    //This util updates all mounts that need an update with the new directory items
    //It's called at the beginning of the checkin, and after each mount if something has changed.
    internal static class AddedDirsLoadedFromHeadUpdater
    {
        /// <summary>
        /// Runs every update inside one checkin workspace transaction, so either all involved
        /// mounts are updated or the whole batch is rolled back. If no mount has reused
        /// directories, it returns before any transaction is opened.
        /// </summary>
        internal static void UpdateAddedDirsLoadedFromHeadOnWorkspace(
            WorkspaceInfo wkInfo,
            MountPointWithPath rootMount,
            AddedDirsLoadedFromHead reusedDirs,
            CheckinChangesFinder localChgFinder)
        {
            List<MountPointWithPath> involvedMounts =
                GetInvolvedMountsFromLeafsToRoot(rootMount, reusedDirs, localChgFinder);

            if (involvedMounts.Count == 0)
                return;

            // The transaction has to exist before the `ResultUpdater` writes anything. The catch
            // below rolls it back on any failure and then rethrows the original exception.
            TransactionManager.Get().CreateWorkspaceTransaction(
                wkInfo, Codice.CM.Common.LockingOperationType.Checkin);

            try
            {
                // The third argument is `false`, so unlike `CheckinConfirmer` this updater is
                // never built with the keep-locked flag.
                ResultUpdater wkUpdater = new ResultUpdater(wkInfo, localChgFinder, false);

                foreach (MountPointWithPath mp in involvedMounts)
                {
                    UpdateWorkspace(mp, reusedDirs.GetMountAddedDirsLoadedFromHead(mp.Id),
                        wkUpdater);
                }
                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        internal static void UpdateAddedDirsLoadedFromHeadUnderMount(
            MountPointWithPath mount,
            AddedDirsLoadedFromHead reusedDirs,
            CheckinChangesFinder localChgFinder,
            ResultUpdater wkUpdater)
        {
            List<MountPointWithPath> involvedMounts =
                GetInvolvedChildrenMounts(mount, reusedDirs, localChgFinder);

            if (involvedMounts.Count == 0)
                return;

            foreach (MountPointWithPath mp in involvedMounts)
            {
                UpdateWorkspace(mp, reusedDirs.GetMountAddedDirsLoadedFromHead(mp.Id), wkUpdater);
            }
        }

        /// <summary>
        /// Returns only the mounts strictly below `mount`, nested ones first. The mount itself is
        /// excluded. `CheckinConfirmer` adds that mount's own reused directories to its result
        /// finder separately, after the added-node translation.
        /// </summary>
        static List<MountPointWithPath> GetInvolvedChildrenMounts(
            MountPointWithPath mount,
            AddedDirsLoadedFromHead reusedDirs,
            CheckinChangesFinder localChgFinder)
        {
            List<MountPointId> neededMounts = reusedDirs.GetMountPointsWithAddedDirsLoadedFromHead();

            if (neededMounts.Count == 0)
                return new List<MountPointWithPath>(0);

            // Ancestors are added before filtering, so an intermediate mount with no reused
            // directories of its own is still updated when it lies between `mount` and a mount
            // that has them.
            AddMissingParents(neededMounts);
            FilterNotChildrenMounts(mount.Id, neededMounts);

            if (neededMounts.Count == 0)
                return new List<MountPointWithPath>(0);

            List<MountPointWithPath> involvedMounts = new List<MountPointWithPath>();

            foreach (MountPointId mountId in neededMounts)
            {
                involvedMounts.Add(localChgFinder.GetXlinkMountPointWithPath(mountId));
            }

            // The list is sorted with the path sorter and then reversed, so the final order is the
            // opposite of path order. For example, "/a" sorts before "/a/b", so "/a/b" is updated
            // before "/a".
            involvedMounts.Sort(
                new MountPointCmPathComparer(PathHelper.GetPathSorter()));

            involvedMounts.Reverse();
            return involvedMounts;
        }
        
        static List<MountPointWithPath> GetInvolvedMountsFromLeafsToRoot(
            MountPointWithPath rootMount,
            AddedDirsLoadedFromHead reusedDirs,
            CheckinChangesFinder localChgFinder)
        {
            List<MountPointId> neededMounts =
                reusedDirs.GetMountPointsWithAddedDirsLoadedFromHead();

            if (neededMounts.Count == 0)
                return new List<MountPointWithPath>(0);

            List<MountPointWithPath> involvedMounts = new List<MountPointWithPath>();
            // The root mount is always included, even when it has no reused directories itself, as
            // the comment below explains.
            involvedMounts.Add(rootMount);

            // Top level mounts are added by default because at this point we don't have access to 
            // any parent mount and, and more importantly, we don't know wheter the mount in which
            // the user is doing the checkin is the root or not.
            if (neededMounts.Count == 1 && neededMounts[0].Equals(rootMount.Id))
                return involvedMounts;

            AddMissingParents(neededMounts);

            foreach (MountPointId mountId in neededMounts)
            {
                // The root was already added at the front of the list, so skipping it here
                // prevents it from appearing twice.
                if (mountId.Equals(rootMount.Id))
                    continue;

                involvedMounts.Add(localChgFinder.GetXlinkMountPointWithPath(mountId));
            }

            involvedMounts.Sort(
                new MountPointCmPathComparer(PathHelper.GetPathSorter()));

            involvedMounts.Reverse();
            return involvedMounts;
        }

        /// <summary>
        /// Extends the list in place with every ancestor of each original entry. For example, [C]
        /// with parent chain C→B→A becomes [C, B, A]. The walk up from an entry stops at the first
        /// ancestor already in the list. Only the original entries are iterated, because the chain
        /// of each appended ancestor has already been walked.
        /// </summary>
        static void AddMissingParents(List<MountPointId> neededMounts)
        {
            int iInitialCount = neededMounts.Count;
            for (int i = 0; i < iInitialCount; i++)
            {
                MountPointId parent = neededMounts[i].Parent;
                while (parent != null)
                {
                    if (neededMounts.Contains(parent))
                        break;

                    neededMounts.Add(parent);
                    parent = parent.Parent;
                }
            }
        }

        static void FilterNotChildrenMounts(
            MountPointId mountId, List<MountPointId> neededMounts)
        {
            // The loop runs backwards so that `RemoveAt` does not shift entries that have not been
            // checked yet.
            for (int i = neededMounts.Count - 1; i >= 0; i--)
            {
                if (IsChildrenMount(neededMounts[i], mountId))
                    continue;

                neededMounts.RemoveAt(i);
            }
        }

        /// <summary>
        /// Returns `false` for the mount itself. When `mountId` is the root, every other mount
        /// counts as a child. Otherwise it returns `true` only if `mountId` appears somewhere on
        /// the parent chain of `childMountId`.
        /// </summary>
        static bool IsChildrenMount(
            MountPointId childMountId, MountPointId mountId)
        {
            if (mountId.Equals(childMountId))
                return false;

            if (mountId.IsRoot)
                return true;

            childMountId = childMountId.Parent;
            while (childMountId != null)
            {
                if (childMountId.Equals(mountId))
                    return true;

                childMountId = childMountId.Parent;
            }

            return false;
        }

        static void UpdateWorkspace(
            MountPointWithPath mount,
            MountAddedDirsLoadedFromHead reusedDirs,
            ResultUpdater wkUpdater)
        {
            // Builds a fresh finder that holds only the reused directory items, so the directory
            // update for `mount` applies just those entries.
            ResultFinder finder = new ResultFinder();
            reusedDirs.UpdateResultFinderWithReusedItems(finder);
            
            wkUpdater.UpdateCheckinResultForDirectories(mount, finder);
        }
    }
}
