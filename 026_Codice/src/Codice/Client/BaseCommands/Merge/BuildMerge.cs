/*
 * Builds the ApplyMerge objects and the StoreMergeProgress stores that the merge, incoming-changes
 * and shelve commands use. Each ApplyMerge factory pairs a progress store with a
 * StoreMergedChanges, adds either a command notifier or a progress notifier, and takes the
 * workspace tree and operations handlers from CmConnection.Get(). Regular merges write their
 * merged changes and progress through the writers and storers from MergeDataStoreFactory.
 * Incoming-changes and shelve merges use the Tmp data store classes for merged changes. Shelve
 * progress also uses Tmp stores, and only its incoming-changes progress comes from the factory.
 */
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Merge;

using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Merge
{
    public static class BuildMerge
    {
        /// <summary>
        /// A regular merge with the workspace's own merge progress store.
        /// </summary>
        public static ApplyMerge ApplyMergeForMerge(WorkspaceInfo wkInfo, ICmdNotifier cmdNotifier)
        {
            // Builds the progress store through ProgressForMerge and then reuses the general
            // regular-merge factory, so the command notifier is set and the progress notifier
            // stays null.
            return ApplyMergeForRegularMergeWithMergeProgress(
                wkInfo, cmdNotifier, ProgressForMerge(wkInfo));
        }

        /// <summary>
        /// Use this when the caller already holds a progress store, for example one from
        /// ProgressForMerge that it wants to keep a reference to. Merged changes go to the
        /// factory-built changes writer, and no progress notifier is attached.
        /// </summary>
        public static ApplyMerge ApplyMergeForRegularMergeWithMergeProgress(
            WorkspaceInfo wkInfo,
            ICmdNotifier cmdNotifier,
            StoreMergeProgress storeMergeProgress)
        {
            StoreMergedChanges storeMergedChanges = new StoreMergedChanges(
                wkInfo,
                MergeDataStoreFactory.BuildMergesChangesWriter());

            // The constructor takes the command notifier first and the progress notifier fifth.
            // Each factory here fills at least one of the two; only ApplyMergeImplForShelve fills
            // both.
            return new ApplyMerge(
                cmdNotifier,
                wkInfo,
                storeMergeProgress,
                storeMergedChanges,
                null,
                CmConnection.Get().GetWorkspaceTreeHandler(),
                CmConnection.Get().GetOperationsHandler());
        }

        /// <summary>
        /// Same stores as the method above, but progress is reported through an IProgressNotifier
        /// and the command notifier is null.
        /// </summary>
        public static ApplyMerge ApplyMergeForRegularMergeWithMergeProgressAndProgressNotifier(
            WorkspaceInfo wkInfo,
            StoreMergeProgress storeMergeProgress,
            IProgressNotifier progressNotifier)
        {

            StoreMergedChanges storeMergedChanges = new StoreMergedChanges(
                wkInfo,
                MergeDataStoreFactory.BuildMergesChangesWriter());

            return new ApplyMerge(null,
                wkInfo,
                storeMergeProgress,
                storeMergedChanges,
                progressNotifier,
                CmConnection.Get().GetWorkspaceTreeHandler(),
                CmConnection.Get().GetOperationsHandler());
        }

        /// <summary>
        /// Same shape as the regular progress-notifier variant, but merged changes go to a
        /// TmpMergeChangesDataStore instead of the factory writer. The caller supplies the progress
        /// store, for instance one from ProgressForIncomingChanges.
        /// </summary>
        public static ApplyMerge ApplyMergeForIncomingChangesWithMergeProgressAndProgressNotifier(
            WorkspaceInfo wkInfo,
            StoreMergeProgress storeMergeProgress,
            IProgressNotifier progressNotifier)
        {
            StoreMergedChanges storeMergedChanges = new StoreMergedChanges(
                wkInfo, new TmpMergeChangesDataStore());

            return new ApplyMerge(null, wkInfo, storeMergeProgress,
                storeMergedChanges,
                progressNotifier,
                CmConnection.Get().GetWorkspaceTreeHandler(),
                CmConnection.Get().GetOperationsHandler());
        }

        /// <summary>
        /// Progress, merges-to-checkin and incoming-changes stores all come from
        /// MergeDataStoreFactory and are wrapped with BuildForMerge.
        /// </summary>
        public static StoreMergeProgress ProgressForMerge(WorkspaceInfo wkInfo)
        {
            return StoreMergeProgress.BuildForMerge(
                wkInfo,
                MergeDataStoreFactory.BuildMergeProgressStorer(),
                MergeDataStoreFactory.BuildMergesToCheckinStorer(),
                MergeDataStoreFactory.BuildIncomingChangesProgress());
        }

        /// <summary>
        /// Uses the same four arguments as ProgressForMerge; only the BuildForIncomingChanges entry
        /// point differs.
        /// </summary>
        public static StoreMergeProgress ProgressForIncomingChanges(
            WorkspaceInfo wkInfo)
        {
            return StoreMergeProgress.BuildForIncomingChanges(
                wkInfo,
                MergeDataStoreFactory.BuildMergeProgressStorer(),
                MergeDataStoreFactory.BuildMergesToCheckinStorer(),
                MergeDataStoreFactory.BuildIncomingChangesProgress());
        }

        /// <summary>
        /// Progress and merges-to-checkin go to Tmp stores, so a shelve merge does not use the
        /// factory storers that ProgressForMerge uses. Only the incoming-changes progress comes
        /// from the factory.
        /// </summary>
        public static StoreMergeProgress ProgressForShelve(WorkspaceInfo wkInfo)
        {
            return StoreMergeProgress.BuildForMerge(
                wkInfo,
                new TmpMergeProgressDataStore(),
                new TmpMergesToCheckinDataStore(),
                MergeDataStoreFactory.BuildIncomingChangesProgress());
        }

        public static ApplyMerge ApplyMergeImplForShelve(
            WorkspaceInfo wkInfo,
            ICmdNotifier cmdNotifier,
            IProgressNotifier progressNotifier)
        {
            // Builds the same progress store that ProgressForShelve returns, inline rather than
            // through that method.
            StoreMergeProgress storeMergeProgress = StoreMergeProgress.BuildForMerge(
                wkInfo,
                new TmpMergeProgressDataStore(),
                new TmpMergesToCheckinDataStore(),
                MergeDataStoreFactory.BuildIncomingChangesProgress());

            StoreMergedChanges storeMergedChanges = new StoreMergedChanges(
                wkInfo,
                new TmpMergeChangesDataStore());

            return new ApplyMerge(
                cmdNotifier,
                wkInfo,
                storeMergeProgress,
                storeMergedChanges,
                progressNotifier,
                CmConnection.Get().GetWorkspaceTreeHandler(),
                CmConnection.Get().GetOperationsHandler());
        }

        /// <summary>
        /// Shelve variant for a caller that already holds a progress store and reports through a
        /// progress notifier. The command notifier is null.
        /// </summary>
        public static ApplyMerge ApplyMergeForShelveWithMergeProgressAndProgressNotifier(
            WorkspaceInfo wkInfo,
            StoreMergeProgress mergeProgress,
            IProgressNotifier progressNotifier)
        {
            StoreMergedChanges storeMergedChanges = new StoreMergedChanges(
                wkInfo, new TmpMergeChangesDataStore());

            return new ApplyMerge(null, wkInfo, mergeProgress,
                storeMergedChanges,
                progressNotifier,
                CmConnection.Get().GetWorkspaceTreeHandler(),
                CmConnection.Get().GetOperationsHandler());
        }

        /// <summary>
        /// Shelve variant with a caller-held progress store and a command notifier. The progress
        /// notifier is null.
        /// </summary>
        public static ApplyMerge ApplyMergeForShelveWithMergeProgress(
            WorkspaceInfo wkInfo,
            ICmdNotifier cmdNotifier,
            StoreMergeProgress storeMergeProgress)
        {
            StoreMergedChanges storeMergedChanges = new StoreMergedChanges(
                wkInfo, new TmpMergeChangesDataStore());

            return new ApplyMerge(
                cmdNotifier,
                wkInfo,
                storeMergeProgress,
                storeMergedChanges,
                null,
                CmConnection.Get().GetWorkspaceTreeHandler(),
                CmConnection.Get().GetOperationsHandler());
        }
    }
}
