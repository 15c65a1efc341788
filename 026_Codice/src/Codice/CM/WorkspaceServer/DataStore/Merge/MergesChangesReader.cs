/*
 * Serves merge changes loaded from the merges-changes data, filtered to the items that a loaded
 * checker reports as loaded in a given mount. GetMergeChanges returns them for a mount, and
 * FillMergeChanges assigns them to each pending link's RevisionMerges. Both acquire the checker
 * lazily, only once a matching entry is found, and the checker holds the workspace tree reader
 * lock until the finally releases it. Combined change types are expanded into one MergeChange per
 * type. TestingMergesChangesReader substitutes a fixed checker and takes no lock.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

using Codice.CM.WorkspaceServer.Tree;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Merge;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    public class MergesChangesReader : IMergesChangesReader
    {
        public IList<MergeChange> GetMergeChanges(MountPointId mountId)
        {
            // Null or empty data returns a new empty list without taking any lock.
            if (mMergesChangesInfo == null ||
                mMergesChangesInfo.Count == 0)
                return new List<MergeChange>(0);

            List<MergeChange> result = new List<MergeChange>();

            ILoadedChecker loadedChecker = null;

            try
            {
                foreach (MergeChangesInfo changesInfo in mMergesChangesInfo)
                {
                    if (!changesInfo.MountId.Equals(mountId))
                        continue;

                    // The checker is created on the first matching entry only, so a mount with no
                    // entries never locks the tree; later matches reuse it.
                    if (loadedChecker == null)
                        loadedChecker = AcquireLoadedChecker();

                    FillMergeChangesLoadedInTheWorkspace(
                        mountId,
                        changesInfo.MergeChanges.Values,
                        loadedChecker,
                        result);
                }

                return result;
            }
            finally
            {
                // ReleaseLoadedChecker ignores null, so the lock is released only if it was taken.
                ReleaseLoadedChecker(loadedChecker);
            }
        }

        /// <summary>
        /// Each link is handled on its own, so the lock is taken and released once per link that
        /// has a matching entry.
        /// </summary>
        public void FillMergeChanges(
            MountPointId mountId, PendingMergeLink[] pendingLinks)
        {
            if (pendingLinks == null || pendingLinks.Length == 0)
                return;

            if (mMergesChangesInfo == null || mMergesChangesInfo.Count == 0)
                return;

            foreach (PendingMergeLink link in pendingLinks)
            {
                FillMergeChanges(mountId, link);
            }
        }

        internal MergesChangesReader(
            WorkspaceTree wkTree, List<MergeChangesInfo> mergesChangesInfo)
        {
            mWkTree = wkTree;

            mMergesChangesInfo = mergesChangesInfo;
        }

        void FillMergeChanges(
            MountPointId mountId, PendingMergeLink link)
        {
            ILoadedChecker loadedChecker = null;

            try
            {
                foreach (MergeChangesInfo changesInfo in mMergesChangesInfo)
                {
                    if (!changesInfo.MountId.Equals(mountId))
                        continue;

                    if (!changesInfo.Merge.Equals(link))
                        continue;

                    if (loadedChecker == null)
                        loadedChecker = AcquireLoadedChecker();

                    // RevisionMerges is assigned, not appended, so if several entries match the
                    // same mount and link the last one wins.
                    link.RevisionMerges = GetMergeChangesToCheckin(
                        mountId,
                        loadedChecker,
                        changesInfo.MergeChanges.Values);
                }
            }
            finally
            {
                ReleaseLoadedChecker(loadedChecker);
            }
        }

        /// <summary>
        /// Takes the tree reader lock before building the checker; on failure it releases the lock
        /// and rethrows, and on success the lock stays held until ReleaseLoadedChecker.
        /// </summary>
        protected virtual ILoadedChecker AcquireLoadedChecker()
        {
            mWkTree.AcquireReaderLock();

            try
            {
                return LoadedChangedChecker.Build(
                    mWkTree.UnsafeGetInternalChangesTree(
                        false));
            }
            catch
            {
                mWkTree.ReleaseReaderLock();
                throw;
            }
        }

        protected virtual void ReleaseLoadedChecker(
            ILoadedChecker loadedChecker)
        {
            if (loadedChecker == null)
                return;

            mWkTree.ReleaseReaderLock();
        }

        /// <summary>
        /// Skips changes whose SourceRevisionId is -1 or whose item is not loaded in mountId, and
        /// expands the rest by type into an array.
        /// </summary>
        MergeChange[] GetMergeChangesToCheckin(
            MountPointId mountId,
            ILoadedChecker loadedChecker,
            ICollection<MergeChange> mergeChanges)
        {
            List<MergeChange> result = new List<MergeChange>();

            foreach (MergeChange change in mergeChanges)
            {
                if (change.SourceRevisionId == -1)
                    continue;

                if (!loadedChecker.IsItemLoaded(
                    mountId, change.Item))
                    continue;

                AddMergeChange(change, result);
            }

            return result.ToArray();
        }

        void FillMergeChangesLoadedInTheWorkspace(
            MountPointId mountId,
            ICollection<MergeChange> mergeChanges,
            ILoadedChecker loadedChecker,
            List<MergeChange> mergesChanges)
        {
            foreach (MergeChange change in mergeChanges)
            {
                if (!loadedChecker.IsItemLoaded(mountId, change.Item))
                    continue;

                AddMergeChange(change, mergesChanges);
            }
        }

        /// <summary>
        /// Adds one MergeChange per type returned by GetMergeChangeTypes, each with the same item
        /// and source revision.
        /// </summary>
        void AddMergeChange(
            MergeChange change, List<MergeChange> mergeChanges)
        {
            List<MergeChangeType> types =
                MergeChangeTypesOperator.GetMergeChangeTypes(change.Type);

            foreach (MergeChangeType type in types)
                mergeChanges.Add(new MergeChange(
                    change.Item, change.SourceRevisionId, type));
        }

        IList<MergeChangesInfo> mMergesChangesInfo;

        WorkspaceTree mWkTree;

        bool mbAcquiredLock = false;
    }

    /// <summary>
    /// The base receives a null tree; both overrides below avoid touching it, returning the
    /// supplied checker and releasing nothing.
    /// </summary>
    public class TestingMergesChangesReader : MergesChangesReader
    {
        public TestingMergesChangesReader(
            List<MergeChangesInfo> mergesChangesInfo,
            ILoadedChecker loadedChecker)
            : base(null, mergesChangesInfo)
        {
            mLoadedChecker = loadedChecker;
        }

        protected override ILoadedChecker AcquireLoadedChecker()
        {
            return mLoadedChecker;
        }

        protected override void ReleaseLoadedChecker(
            ILoadedChecker loadedChecker)
        {
        }

        ILoadedChecker mLoadedChecker;
    }
}
