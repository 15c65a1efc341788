/*
 * Records, per workspace mount, how far a merge or incoming-changes operation has got, so an
 * interrupted operation can be resumed and its completion detected. StoreMergeProgress writes the
 * directory conflicts, file conflicts and difference item ids already handled into the mount's
 * MergeProgressInfo, read and saved back through IStoreMergeProgress. When a merge finishes, its
 * link moves from that store into IStoreMergeLinksToCheckin. StartMerge runs the guards that stop
 * a plain merge and an incoming-changes operation from overlapping. MergeProgressChecker and
 * MergeProgressContains answer membership queries against the saved progress, and
 * PersistentDirectoryCode builds the string key that directory conflicts are stored under.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Commands.Merge;
using Codice.LogWrapper;
using System;

using GluonCommon = Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    /// <summary>
    /// Facade over three stores for one workspace; the constructor is private, so instances come
    /// only from the two factory methods, which differ just in the incoming-changes flag read by
    /// StartMerge and CheckOtherOperationInProgress.
    /// </summary>
    public sealed class StoreMergeProgress
    {
        public static StoreMergeProgress BuildForMerge(
            WorkspaceInfo wkInfo,
            IStoreMergeProgress progressDataStore,
            IStoreMergeLinksToCheckin completedDataStore,
            IStoreIncomingChangesProgress incomingChangesProgress)
        {
            return new StoreMergeProgress(
                wkInfo, progressDataStore, completedDataStore, incomingChangesProgress, false);
        }

        public static StoreMergeProgress BuildForIncomingChanges(
           WorkspaceInfo wkInfo,
           IStoreMergeProgress progressDataStore,
           IStoreMergeLinksToCheckin completedDataStore,
           IStoreIncomingChangesProgress incomingChangesProgress)
        {
            return new StoreMergeProgress(
                wkInfo, progressDataStore, completedDataStore, incomingChangesProgress, true);
        }

        StoreMergeProgress(
            WorkspaceInfo wkInfo,
            IStoreMergeProgress progressDataStore,
            IStoreMergeLinksToCheckin completedDataStore,
            IStoreIncomingChangesProgress incomingChangesProgress,
            bool bIsIncomingChanges)
        {
            mWkInfo = wkInfo;
            mStoreMergeProgress = progressDataStore;
            mStoreMergeLinksToCheckin = completedDataStore;
            mIncomingChangesProgress = incomingChangesProgress;
            mbIsIncomingChanges = bIsIncomingChanges;
        }

        /// <summary>
        /// Marks every merge currently in progress in the workspace as completed, throwing
        /// NO_MERGES_IN_PROGRESS when there are none. Each mount's link is logged and then passed
        /// to CompleteMerge, which clears the mount's progress and queues the link for checkin.
        /// </summary>
        public static void SetMergeInProgressAsCompleted(
            WorkspaceInfo wkInfo, StoreMergeProgress storeMergeProgress)
        {
            IDictionary<MountPoint, PendingMergeLink> inProgress =
                storeMergeProgress.GetInProgressMergesForTesting();

            if (inProgress == null || inProgress.Count == 0)
                throw new CmClientException("NO_MERGES_IN_PROGRESS", wkInfo.ClientPath);

            PendingMergeLink mergeLink;
            foreach (MountPoint mount in inProgress.Keys)
            {
                // Skips a key whose value can no longer be read, so a missing entry is passed over
                // rather than treated as an error.
                if (!inProgress.TryGetValue(mount, out mergeLink))
                    continue;

                mLog.InfoFormat(
                    "Set merge in progress as completed. Merge: {0}",
                    MergeLinkLog.Get(mount, mergeLink));

                storeMergeProgress.CompleteMerge(mount, mergeLink);
            }
        }

        /// <summary>
        /// Read-modify-write of the mount's progress: the stored MergeProgressInfo is read, new
        /// conflicts are merged in without duplicates, and the whole record is saved back. A null
        /// or empty list returns before the store is touched.
        /// </summary>
        public void SaveFileConflicts(MountPoint mount,
            List<GluonCommon.FileConflict> fileConflicts)
        {
            if (fileConflicts == null || fileConflicts.Count == 0)
                return;

            MergeProgressInfo progress = mStoreMergeProgress.ReadMergeProgress(mWkInfo, mount);

            UpdateFileConflicts(progress, fileConflicts);

            mStoreMergeProgress.SaveMergeProgress(mWkInfo, progress);
        }

        public void SaveDirectoryConflicts(MountPoint mount,
            List<GluonCommon.DirectoryConflict> dirConflicts)
        {
            if (dirConflicts == null || dirConflicts.Count == 0)
                return;

            MergeProgressInfo progress = mStoreMergeProgress.ReadMergeProgress(mWkInfo, mount);

            UpdateDirectoryConflicts(progress, dirConflicts);

            mStoreMergeProgress.SaveMergeProgress(mWkInfo, progress);
        }

        /// <summary>
        /// Same read-merge-save cycle as SaveFileConflicts, but keyed by each difference's ItemId.
        /// </summary>
        public void SaveDifferences<T>(MountPoint mount,
            List<T> differences) where T : Difference
        {
            if (differences == null || differences.Count == 0)
                return;

            MergeProgressInfo progress = mStoreMergeProgress.ReadMergeProgress(mWkInfo, mount);

            UpdateDifferences(progress, differences);

            mStoreMergeProgress.SaveMergeProgress(mWkInfo, progress);
        }

        /// <summary>
        /// Rebuilds the link for the given source from its ancestor changeset, source changeset and
        /// merge type, and compares it by Equals against the links already completed for the mount.
        /// Returns false when the mount has no completed merges.
        /// </summary>
        internal bool IsCurrentMergeCompleted(
            MountPoint mount, MergeSource source)
        {
            PendingMergeLink[] completedMerges = GetCompletedMerges(mount);

            if (completedMerges == null || completedMerges.Length == 0)
                return false;

            PendingMergeLink current = new PendingMergeLink(
                source.ancestorCsetId, source.srcCsetId,
                MergeTypeTranslator.GetMergeType(source));

            foreach (PendingMergeLink mergeLink in completedMerges)
            {
                if (current.Equals(mergeLink))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Order matters: the overlap guard runs first and throws on a conflicting operation.
        /// Restarting the merge already in progress returns early, so the conflicts saved so far
        /// survive and the merge resumes. Otherwise a fresh MergeProgressInfo holding only the
        /// mount and link is saved, replacing any earlier progress for that mount.
        /// </summary>
        public void StartMerge(MountPoint mount, PendingMergeLink link)
        {
            CheckOtherOperationInProgress(mount, link);

            PendingMergeLink inProgress =
                mStoreMergeProgress.GetInProgressMergeLink(mWkInfo, mount);

            if (IsSameMergeInProgress(link, inProgress))
                return;

            // In incoming-changes mode, a non-null link here is only possible when incoming
            // changes are already in progress, because otherwise the guard throws on any
            // in-progress merge. That older link's progress is discarded; when nothing is in
            // progress, the incoming-changes marker is started instead.
            if (mbIsIncomingChanges)
            {
                if (inProgress == null)
                    mIncomingChangesProgress.Start(mWkInfo);
                else
                    mStoreMergeProgress.CleanMount(mWkInfo, mount);
            }

            MergeProgressInfo progress = new MergeProgressInfo();
            progress.Mount = mount;
            progress.MergeLink = link;

            mStoreMergeProgress.SaveMergeProgress(mWkInfo, progress);
        }

        public bool IsMergeInProgress(MountPoint mount)
        {
            return mStoreMergeProgress.GetInProgressMergeLink(mWkInfo, mount) != null;
        }

        /// <summary>
        /// Throws CmClientException when the requested operation may not run now. Incoming-changes
        /// mode checks every mount and any merges pending confirmation; merge mode compares only
        /// this mount's in-progress link with the requested one.
        /// </summary>
        public void CheckOtherOperationInProgress(
            MountPoint mount, PendingMergeLink currentMerge)
        {
            if (mbIsIncomingChanges)
            {
                CheckInProgressForIncomingChanges(mWkInfo, mount);
            }
            else
            {
                PendingMergeLink inProgress =
                    mStoreMergeProgress.GetInProgressMergeLink(mWkInfo, mount);

                CheckInProgressForMerge(currentMerge, inProgress);
            }
        }

        /// <summary>
        /// True only when every conflict and difference in the merge result is already recorded in
        /// the saved progress. File conflicts are included in this check.
        /// </summary>
        public bool IsCompleted(MountPoint mount, MergeResult merge)
        {
            return CheckIsCompleted(mount, merge, true);
        }

        /// <summary>
        /// Same as IsCompleted except that FileConflicts are not checked; FilesModifiedOnSource and
        /// all the difference lists are still required.
        /// </summary>
        public bool IsCompletedExceptForFileConflicts(
            MountPoint mount, MergeResult merge)
        {
            return CheckIsCompleted(mount, merge, false);
        }

        /// <summary>
        /// Each call returns a new checker with its own cache, so saves made after it was created
        /// are seen by the next checker, not this one.
        /// </summary>
        public MergeProgressChecker GetMergeProgressChecker()
        {
            return new MergeProgressChecker(mWkInfo, mStoreMergeProgress);
        }

        /// <summary>
        /// Returns null, not an empty array, when the store has no list for the mount.
        /// </summary>
        internal PendingMergeLink[] GetCompletedMerges(MountPoint mount)
        {
            List<PendingMergeLink> mergeLinks =
                mStoreMergeLinksToCheckin.GetMerges(mWkInfo, mount);

            return mergeLinks == null ?
                null :
                mergeLinks.ToArray();
        }

        /// <summary>
        /// Clears the mount's progress before adding the link to the links to check in, so a
        /// completed merge no longer counts as in progress.
        /// </summary>
        public void CompleteMerge(MountPoint mount, PendingMergeLink link)
        {
            mStoreMergeProgress.CleanMount(mWkInfo, mount);
            mStoreMergeLinksToCheckin.AddMerge(mWkInfo, mount, link);
        }

        public IDictionary<MountPoint, PendingMergeLink> GetInProgressMergesForTesting()
        {
            return mStoreMergeProgress.GetInProgressMergeLinks(mWkInfo);
        }

        /// <summary>
        /// Each category is checked in turn and the first one missing an entry returns false; an
        /// empty or null list counts as fully contained. For example, with three adds in the result
        /// but only two of their item ids saved, ContainsDifferenceList fails and the merge is
        /// reported as not completed.
        /// </summary>
        bool CheckIsCompleted(
            MountPoint mount,
            MergeResult merge,
            bool bCheckFileConflicts)
        {
            MergeProgressInfo mergeProgress =
                mStoreMergeProgress.ReadMergeProgress(mWkInfo, mount);

            if (!ContainsDirectoryConflictList(
                mergeProgress,
                merge.ResultConflicts.GetAllDirectoryConflicts()))
            {
                return false;
            }

            if (bCheckFileConflicts &&
                !ContainsFileConflictList(
                    mergeProgress, merge.ResultConflicts.FileConflicts))
                return false;

            if (!ContainsFileConflictList(
                    mergeProgress, merge.ResultConflicts.FilesModifiedOnSource))
                return false;


            if (!ContainsDifferenceList(
                    mergeProgress, merge.ResultConflicts.AddsToApply))
                return false;

            if (!ContainsDifferenceList(
                    mergeProgress, merge.ResultConflicts.MovesToApply))
                return false;

            if (!ContainsDifferenceList(
                    mergeProgress, merge.ResultConflicts.DeletesToApply))
                return false;

            if (!ContainsDifferenceList(
                    mergeProgress, merge.ResultConflicts.FSProtectionsToApply))
                return false;
            return true;
        }

        /// <summary>
        /// Matches each conflict by its PersistentDirectoryCode key; if the progress record is
        /// null, any non-empty list fails.
        /// </summary>
        bool ContainsDirectoryConflictList(
            MergeProgressInfo progress, System.Collections.IList directoryConflicts)
        {
            if (directoryConflicts == null || directoryConflicts.Count == 0)
                return true;

            foreach (GluonCommon.DirectoryConflict conflict in directoryConflicts)
            {
                if (!MergeProgressContains.DirectoryConflict(progress, conflict))
                    return false;
            }

            return true;
        }

        bool ContainsFileConflictList(
            MergeProgressInfo progress,
            MergeConflictArray fileConflicts)
        {
            if (fileConflicts == null || fileConflicts.Count == 0)
                return true;

            // Looks up each conflict by its source ItemId, the same id UpdateFileConflicts saves.
            foreach (GluonCommon.FileConflict conflict in fileConflicts)
            {
                if (!MergeProgressContains.FileConflict(progress, conflict))
                    return false;
            }

            return true;
        }

        bool ContainsDifferenceList<T>(
            MergeProgressInfo progress, List<T> differencesList)
            where T : Difference
        {
            if (differencesList == null || differencesList.Count == 0)
                return true;

            foreach (Difference difference in differencesList)
            {
                if (!MergeProgressContains.Difference(progress, difference))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Adds each difference's ItemId at most once and skips null entries, so saving the same
        /// list twice leaves the set unchanged.
        /// </summary>
        void UpdateDifferences<T>(MergeProgressInfo progress, List<T> differences)
            where T : Difference
        {
            if (differences == null || differences.Count == 0)
                return;

            foreach (Difference difference in differences)
            {
                if (difference == null)
                    continue;

                if (progress.DiffItemIds.Contains(difference.ItemId))
                    continue;

                progress.DiffItemIds.Add(difference.ItemId);
            }
        }

        /// <summary>
        /// Directory conflicts are stored as PersistentDirectoryCode strings, the same key
        /// MergeProgressContains.DirectoryConflict recomputes, so the two must stay built the same
        /// way.
        /// </summary>
        void UpdateDirectoryConflicts(MergeProgressInfo progress,
            List<GluonCommon.DirectoryConflict> dirConflicts)
        {
            if (dirConflicts == null || dirConflicts.Count == 0)
                return;

            foreach (GluonCommon.DirectoryConflict conflict in dirConflicts)
            {
                if (conflict == null)
                    continue;

                string dirCode =
                    PersistentDirectoryCode.Get(conflict);

                if (progress.DirectoryConflictCodes.Contains(dirCode))
                    continue;

                progress.DirectoryConflictCodes.Add(dirCode);
            }
        }

        void UpdateFileConflicts(MergeProgressInfo progress,
            List<GluonCommon.FileConflict> fileConflicts)
        {
            if (fileConflicts == null || fileConflicts.Count == 0)
                return;

            foreach (GluonCommon.FileConflict conflict in fileConflicts)
            {
                if (conflict == null)
                    continue;

                // Saved by Src.ItemId, the same id MergeProgressContains.FileConflict looks up.
                if (progress.FileConflictItemIds.Contains(conflict.Src.ItemId))
                    continue;

                progress.FileConflictItemIds.Add(conflict.Src.ItemId);
            }
        }

        /// <summary>
        /// Incoming changes already underway are allowed to continue. Otherwise the operation is
        /// refused when any mount has a merge in progress (the error reports the first link's type
        /// and source changeset) or when this mount has merges completed but not yet checked in.
        /// </summary>
        void CheckInProgressForIncomingChanges(WorkspaceInfo wkInfo, MountPoint mount)
        {
            if (mIncomingChangesProgress.IsInProgress(mWkInfo))
                return;

            IDictionary<MountPoint, PendingMergeLink> inProgressMounts =
                mStoreMergeProgress.GetInProgressMergeLinks(wkInfo);
            if (inProgressMounts != null && inProgressMounts.Count > 0)
            {
                PendingMergeLink first = GetFirst(inProgressMounts.Values);
                throw new CmClientException(
                    "CANNOT_INCOMING_CHANGES_MERGE_IN_PROGRESS",
                    first.MergeType, first.SourceChangesetId);
            }

            List<PendingMergeLink> pendingMerges =
                mStoreMergeLinksToCheckin.GetMerges(wkInfo, mount);

            if (pendingMerges == null || pendingMerges.Count == 0)
                return;

            throw new CmClientException(
                "CANNOT_INCOMING_CHANGES_MERGE_PENDING_TO_CONFIRM");
        }

        /// <summary>
        /// A running incoming-changes operation always blocks a merge. With no merge in progress,
        /// or the same link in progress (a resume), the call passes; a different link throws with
        /// that link's type and source changeset.
        /// </summary>
        void CheckInProgressForMerge(
            PendingMergeLink currentMerge, PendingMergeLink inProgress)
        {
            if (mIncomingChangesProgress.IsInProgress(mWkInfo))
                throw new CmClientException("CANNOT_MERGE_INCOMING_CHANGES_IN_PROGRESS");

            if (inProgress == null)
                return;

            if (IsSameMergeInProgress(currentMerge, inProgress))
                return;

            throw new CmClientException(
                "CANNOT_MERGE_MERGE_IN_PROGRESS", inProgress.MergeType, inProgress.SourceChangesetId);
        }

        /// <summary>
        /// Null-tolerant comparison: with no link in progress the answer is false; otherwise
        /// PendingMergeLink.Equals decides.
        /// </summary>
        static bool IsSameMergeInProgress(
            PendingMergeLink currentMerge, PendingMergeLink inProgress)
        {
            if (inProgress == null)
                return false;

            return currentMerge.Equals(inProgress);
        }

        /// <summary>
        /// Returns the first value in enumeration order, or null for an empty collection; the only
        /// caller checks Count &gt; 0 before calling.
        /// </summary>
        static PendingMergeLink GetFirst(
            ICollection<PendingMergeLink> mergeLinks)
        {
            foreach (PendingMergeLink mergeLink in mergeLinks)
                return mergeLink;

            return null;
        }

        /// <summary>
        /// Set once by the factory method; true selects the incoming-changes rules.
        /// </summary>
        bool mbIsIncomingChanges;
        IStoreMergeProgress mStoreMergeProgress;
        IStoreMergeLinksToCheckin mStoreMergeLinksToCheckin;
        IStoreIncomingChangesProgress mIncomingChangesProgress;
        WorkspaceInfo mWkInfo;

        static readonly ILog mLog = LogManager.GetLogger("Merge");
    }

    /// <summary>
    /// Read-only view over saved merge progress that reads each mount's record from the store at
    /// most once per instance and answers the three Contains queries from that cache.
    /// </summary>
    public class MergeProgressChecker
    {
        public MergeProgressChecker(
            WorkspaceInfo wkInfo, IStoreMergeProgress dataStore)
        {
            mWkInfo = wkInfo;
            mDataStore = dataStore;
            mProgress = new Dictionary<MountPoint, MergeProgressInfo>();
        }

        public bool Contains(
            MountPoint mount, GluonCommon.DirectoryConflict directoryConflict)
        {
            MergeProgressInfo progress = LoadMergeProgress(mount);

            return MergeProgressContains.DirectoryConflict(
                progress, directoryConflict);
        }

        public bool Contains(
            MountPoint mount, GluonCommon.Difference difference)
        {
            MergeProgressInfo progress = LoadMergeProgress(mount);

            return MergeProgressContains.Difference(
                progress, difference);
        }

        public bool Contains(
            MountPoint mount, GluonCommon.FileConflict fileConflict)
        {
            MergeProgressInfo progress = LoadMergeProgress(mount);

            return MergeProgressContains.FileConflict(
                progress, fileConflict);
        }

        /// <summary>
        /// Caches whatever the store returns, null included, so later calls for the same mount
        /// never re-read it and later saves are not visible here.
        /// </summary>
        MergeProgressInfo LoadMergeProgress(MountPoint mount)
        {
            MergeProgressInfo result;
            if (mProgress.TryGetValue(mount, out result))
                return result;

            result = mDataStore.ReadMergeProgress(mWkInfo, mount);
            mProgress[mount] = result;
            return result;
        }

        Dictionary<MountPoint, MergeProgressInfo> mProgress;
        WorkspaceInfo mWkInfo;
        IStoreMergeProgress mDataStore;
    }

    /// <summary>
    /// Shared membership tests used by both StoreMergeProgress and MergeProgressChecker. A null
    /// progress record or null set returns false rather than throwing.
    /// </summary>
    internal static class MergeProgressContains
    {
        internal static bool DirectoryConflict(
            MergeProgressInfo progress,
            GluonCommon.DirectoryConflict conflict)
        {
            if (progress == null) return false;
            if (progress.DirectoryConflictCodes == null) return false;

            return progress.DirectoryConflictCodes.Contains(
                PersistentDirectoryCode.Get(conflict));
        }

        internal static bool Difference(
            MergeProgressInfo progress, GluonCommon.Difference difference)
        {
            if (progress == null) return false;
            if (progress.DiffItemIds == null) return false;

            return progress.DiffItemIds.Contains(difference.ItemId);
        }

        internal static bool FileConflict(
          MergeProgressInfo progress, GluonCommon.FileConflict conflict)
        {
            if (progress == null) return false;
            if (progress.FileConflictItemIds == null) return false;

            // File conflicts are identified only by the source item id; destination data plays no
            // part in the match.
            return progress.FileConflictItemIds.Contains(conflict.Src.ItemId);
        }
    }

    /// <summary>
    /// Builds the key a directory conflict is saved under: its unlocalized name, source item id and
    /// destination item id joined by single spaces. For example, source item 10 and destination
    /// item 12 give "&lt;name&gt; 10 12", so two conflicts of the same kind on the same pair of
    /// items share a key.
    /// </summary>
    internal static class PersistentDirectoryCode
    {
        internal static string Get(GluonCommon.DirectoryConflict conflict)
        {
            return string.Format("{0} {1} {2}",
                conflict.GetUnlocalizedName(),
                conflict.GetSrcItemId(),
                conflict.GetDstItemId());
        }
    }
}
