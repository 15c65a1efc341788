/*
 * Tracks, per process, which workspaces are locked and by which thread, layering a set of lock
 * type flags over one file-based WorkspaceOperationLock per workspace. The first LockWorkspace
 * call for a workspace takes the file lock and records the calling thread. Later calls from that
 * thread only add flags, while any other thread gets a WORKSPACE_LOCKED exception naming the
 * holding operation. UnlockWorkspace clears flags and releases the file lock once none remain. All
 * registry access is serialized on mSyncRoot, including the file work done while locking and
 * unlocking.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer.WorkspaceLocks;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    public static class WorkspaceLock
    {
        public static void LockWorkspace(
            WorkspaceInfo wkInfo, WorkspaceLockTypes lockType, LockingOperationType operationType)
        {
            // A null workspace is a no-op here and in UnlockWorkspace; the query methods return
            // false for it.
            if (wkInfo == null)
                return;

            lock (mSyncRoot)
            {
                WorkspaceLockInfo wkLockInfo;
                if (mLocks.TryGetValue(wkInfo, out wkLockInfo))
                {
                    // Locking is reentrant only for the owning thread; other threads fail at once
                    // instead of waiting.
                    if (!wkLockInfo.IsHeldByThisThread())
                        throw BuildLockException(wkInfo, wkLockInfo.LockOperation);

                    AddLockTypes(wkInfo, wkLockInfo, lockType);

                    return;
                }

                // If the file lock cannot be taken, TryToCreateLock throws and nothing is
                // registered.
                TryToCreateLock(wkInfo, lockType, operationType);
            }
        }

        public static void UnlockWorkspace(
            WorkspaceInfo wkInfo, WorkspaceLockTypes lockType)
        {
            if (wkInfo == null)
                return;

            lock (mSyncRoot)
            {
                WorkspaceLockInfo wkLockInfo;
                // Unlocking a workspace that is not held, or is held by another thread, only logs
                // a warning and returns.
                if (!mLocks.TryGetValue(wkInfo, out wkLockInfo) ||
                    !wkLockInfo.IsHeldByThisThread())
                {
                    mLog.WarnFormat(
                        "Error trying to unlock {0} because the lock is not held!!",
                        wkInfo.ClientPath);
                    return;
                }

                // For example, if the workspace is held with flags A|B, unlocking A leaves B set,
                // so the workspace stays locked until B is removed too.
                RemoveLockTypes(wkLockInfo, lockType);

                if (!NeedUnLockWorkspace(wkLockInfo))
                    return;

                DoUnlock(wkInfo, wkLockInfo);
            }
        }

        public static bool AreAllLocksHeld(
            WorkspaceInfo wkInfo, WorkspaceLockTypes lockType)
        {
            if (wkInfo == null)
                return false;

            lock (mSyncRoot)
            {
                WorkspaceLockInfo wkLockInfo;
                if (!mLocks.TryGetValue(wkInfo, out wkLockInfo))
                    return false;

                // With lockType None this returns true whenever the workspace is registered,
                // because every flag set contains the empty set.
                return WorkspaceLockTypesOperator.ContainsAll(wkLockInfo.LockTypes, lockType);
            }
        }

        public static bool IsAnyLockHeld(
            WorkspaceInfo wkInfo, WorkspaceLockTypes locks)
        {
            if (wkInfo == null)
                return false;

            lock (mSyncRoot)
            {
                WorkspaceLockInfo wkLockInfo;
                if (!mLocks.TryGetValue(wkInfo, out wkLockInfo))
                    return false;

                return WorkspaceLockTypesOperator.ContainsAny(wkLockInfo.LockTypes, locks);
            }
        }

        static void AddLockTypes(
            WorkspaceInfo wkInfo, WorkspaceLockInfo wkLockInfo, WorkspaceLockTypes lockTypes)
        {
            if (WorkspaceLockTypesOperator.ContainsAll(wkLockInfo.LockTypes, lockTypes))
            {
                mLog.DebugFormat(
                   "Workspace {0} has already a lock for {1}.",
                    wkInfo.ClientPath, lockTypes);

                return;
            }

            // The check keeps the missing-types computation from running when debug logging is
            // off.
            if (mLog.IsDebugEnabled())
            {
                mLog.DebugFormat(
                    "Add lock for {0} for workspace {1}." +
                    "It doesn't lock the workspace, it is already locked.",
                    WorkspaceLockTypesOperator.GetMissingTypes(
                        wkLockInfo.LockTypes, lockTypes), wkInfo.ClientPath);
            }

            wkLockInfo.LockTypes = WorkspaceLockTypesOperator.AddTypes(
                wkLockInfo.LockTypes, lockTypes);
        }

        static void TryToCreateLock(
            WorkspaceInfo wkInfo, WorkspaceLockTypes lockTypes, LockingOperationType operationType)
        {
            WorkspaceOperationLock operationLock = new WorkspaceOperationLock(wkInfo);

            // Returns None when the file lock was taken; otherwise it returns the operation
            // recorded by the current holder, which may be another process.
            LockingOperationType existingOperationType = operationLock.Lock(operationType);

            if (existingOperationType != LockingOperationType.None)
            {
                throw BuildLockException(wkInfo, existingOperationType);
            }

            WorkspaceLockInfo wkLockInfo = new WorkspaceLockInfo(
                operationLock, lockTypes, operationType);

            // The entry is registered only after the file lock succeeded, so mLocks never holds an
            // entry without its file lock.
            mLocks.Add(wkInfo, wkLockInfo);

            mLog.DebugFormat("Workspace {0} locked by process {1}", wkInfo.ClientPath,
                LockingOperationName.Get(operationType));
        }

        static void RemoveLockTypes(
            WorkspaceLockInfo wkLockInfo, WorkspaceLockTypes lockTypes)
        {
            if (!WorkspaceLockTypesOperator.ContainsAny(wkLockInfo.LockTypes, lockTypes))
                return;

            wkLockInfo.LockTypes = WorkspaceLockTypesOperator.RemoveTypes(
                wkLockInfo.LockTypes, lockTypes);
        }

        static bool NeedUnLockWorkspace(WorkspaceLockInfo wkLockInfo)
        {
            return WorkspaceLockTypesOperator.IsEmpty(wkLockInfo.LockTypes);
        }

        static void DoUnlock(WorkspaceInfo wkInfo, WorkspaceLockInfo wkLockInfo)
        {
            // The entry leaves the registry before the file lock is released.
            // WorkspaceOperationLock.Unlock logs errors instead of throwing them, so the entry is
            // gone even if the release fails.
            mLocks.Remove(wkInfo);
            wkLockInfo.OperationLock.Unlock();
            mLog.DebugFormat("Workspace {0} unlocked", wkInfo.ClientPath);
        }

        static CmException BuildLockException(
            WorkspaceInfo wkInfo, LockingOperationType operationType)
        {
            return new CmException(
                "WORKSPACE_LOCKED",
                wkInfo.Name, LockingOperationName.Get(operationType));
        }

        /// <summary>
        /// Holds the workspaces locked by this process; an entry exists only between a successful
        /// TryToCreateLock and DoUnlock.
        /// </summary>
        static Dictionary<WorkspaceInfo, WorkspaceLockInfo> mLocks =
            new Dictionary<WorkspaceInfo, WorkspaceLockInfo>();

        static Object mSyncRoot = new Object();
        static readonly ILog mLog = LogManager.GetLogger("WorkspaceLock");
    }
}
