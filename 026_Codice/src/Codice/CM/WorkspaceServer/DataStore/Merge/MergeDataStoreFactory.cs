/*
 * Hands out interface-typed merge and incoming-changes stores. Their private implementations
 * forward each call unchanged to the static data stores, so callers depend on interfaces rather
 * than on static classes. The progress, checkin-links, changes-writer and incoming-progress
 * builders create a new stateless adapter on each call. The finder and reader builders instead
 * read the workspace's stored merge changes list while they are being built, and pass that list to
 * the constructor of the returned object.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.CM.WorkspaceServer.DataStore.IncomingChanges;
using Codice.CM.WorkspaceServer.Tree;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    public static class MergeDataStoreFactory
    {
        /// <summary>
        /// Returns an adapter over MergeProgressDataStore, which keeps per-mount merge progress in
        /// a workspace config file.
        /// </summary>
        public static IStoreMergeProgress BuildMergeProgressStorer()
        {
            return new MergeProgress();
        }

        public static IStoreMergeLinksToCheckin BuildMergesToCheckinStorer()
        {
            return new MergesToCheckin();
        }

        public static IWriteMergeChanges BuildMergesChangesWriter()
        {
            return new MergeChangesWriter();
        }

        public static IStoreIncomingChangesProgress BuildIncomingChangesProgress()
        {
            return new IncomingChangesProgress();
        }

        public static IChangedItemsMergesFinder BuildChangedItemsMergesFinder(
            WorkspaceInfo wkInfo)
        {
            // The stored merge changes are read once, at build time, and handed to the finder's
            // constructor.
            List<MergeChangesInfo> mergesChanges = 
                MergesChangesDataStore.ReadMergeChangesInfoList(wkInfo);

            return new ChangedItemsMergesFinder(mergesChanges);
        }

        public static IMergesChangesReader BuildMergesChangesReader(
            WorkspaceInfo wkInfo)
        {
            List<MergeChangesInfo> mergesChanges =
                MergesChangesDataStore.ReadMergeChangesInfoList(wkInfo);

            // The reader also needs the workspace tree, which comes from the shared tree cache
            // rather than being loaded here.
            WorkspaceTree workspaceTree =
                WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            return new MergesChangesReader(workspaceTree, mergesChanges);
        }

        /// <summary>
        /// Holds no fields, so every instance behaves the same; each member is an explicit
        /// interface implementation and is reachable only through IStoreMergeProgress.
        /// </summary>
        class MergeProgress : IStoreMergeProgress
        {
            void IStoreMergeProgress.CleanMount(
                WorkspaceInfo wkInfo,
                MountPoint mount)
            {
                MergeProgressDataStore.CleanMount(wkInfo, mount);
            }

            PendingMergeLink IStoreMergeProgress.GetInProgressMergeLink(
                WorkspaceInfo wkInfo,
                MountPoint mount)
            {
                return MergeProgressDataStore.GetInProgressMergeLink(
                    wkInfo, mount);
            }

            IDictionary<MountPoint, PendingMergeLink> 
                IStoreMergeProgress.GetInProgressMergeLinks(
                    WorkspaceInfo wkInfo)
            {
                return MergeProgressDataStore.GetInProgressMergeLinks(wkInfo);
            }

            MergeProgressInfo IStoreMergeProgress.ReadMergeProgress(
                WorkspaceInfo wkInfo,
                MountPoint mount)
            {
                return MergeProgressDataStore.ReadMergeProgress(
                    wkInfo, mount);
            }

            void IStoreMergeProgress.SaveMergeProgress(
                WorkspaceInfo wkInfo,
                MergeProgressInfo progress)
            {
                MergeProgressDataStore.SaveMergeProgress(wkInfo, progress);
            }
        }

        /// <summary>
        /// Stateless adapter that appends a merge's changes for one mount id through
        /// MergesChangesDataStore.
        /// </summary>
        class MergeChangesWriter : IWriteMergeChanges
        {
            void IWriteMergeChanges.AddChanges(
                WorkspaceInfo wkInfo,
                MountPointId mountId,
                PendingMergeLink merge,
                IList<MergeChange> mergeChanges)
            {
                MergesChangesDataStore.AddChanges(
                    wkInfo, mountId, merge, mergeChanges);
            }
        }

        /// <summary>
        /// Stateless adapter over MergesToCheckinDataStore that records pending merge links per
        /// mount and lists them back for that mount.
        /// </summary>
        class MergesToCheckin : IStoreMergeLinksToCheckin
        {
            void IStoreMergeLinksToCheckin.AddMerge(
                WorkspaceInfo wkInfo,
                MountPoint mount, 
                PendingMergeLink merge)
            {
                MergesToCheckinDataStore.AddMerge(wkInfo, mount, merge);
            }

            List<PendingMergeLink> IStoreMergeLinksToCheckin.GetMerges(
                WorkspaceInfo wkInfo,
                MountPoint mount)
            {
                return MergesToCheckinDataStore.GetMerges(wkInfo, mount);
            }
        }

        /// <summary>
        /// Stateless adapter over the incoming-changes progress store; the fully qualified name
        /// reaches that store's nested Progress member in another namespace.
        /// </summary>
        class IncomingChangesProgress : IStoreIncomingChangesProgress
        {
            void IStoreIncomingChangesProgress.Start(WorkspaceInfo wkInfo)
            {
                Codice.CM.WorkspaceServer.DataStore.IncomingChanges.StoreIncomingChanges.Progress.Start(wkInfo);
            }

            bool IStoreIncomingChangesProgress.IsInProgress(WorkspaceInfo wkInfo)
            {
                return Codice.CM.WorkspaceServer.DataStore.IncomingChanges.StoreIncomingChanges.Progress.IsInProgress(wkInfo);
            }
        }
    }
}
