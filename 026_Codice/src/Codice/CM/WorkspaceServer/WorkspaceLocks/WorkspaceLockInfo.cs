/*
 * A per-workspace lock record kept by WorkspaceLock: the file-based operation lock, the current
 * set of lock type flags, the operation that took the lock, and the managed id of the thread that
 * created the record. The thread id is fixed at construction, so IsHeldByThisThread is true only
 * on that thread. Only LockTypes changes afterwards.
 */
using System.Threading;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.WorkspaceLocks
{
    internal class WorkspaceLockInfo
    {
        internal WorkspaceLockInfo(
            WorkspaceOperationLock operationLock,
            WorkspaceLockTypes lockTypes,
            LockingOperationType lockOperation)
        {
            mThreadId = GetCurrentThreadId();
            mOperationLock = operationLock;
            mLockTypes = lockTypes;
            mLockOperation = lockOperation;
        }

        internal WorkspaceOperationLock OperationLock
        {
            get { return mOperationLock; }
        }

        internal WorkspaceLockTypes LockTypes
        {
            get { return mLockTypes; }
            set { mLockTypes = value; }
        }

        internal LockingOperationType LockOperation
        {
            get { return mLockOperation; }
        }

        internal bool IsHeldByThisThread()
        {
            return mThreadId == GetCurrentThreadId();
        }

        long GetCurrentThreadId()
        {
            return Thread.CurrentThread.ManagedThreadId;
        }

        WorkspaceOperationLock mOperationLock;
        long mThreadId;
        WorkspaceLockTypes mLockTypes;
        LockingOperationType mLockOperation;
    }
}
