/*
 * Locks a workspace for one named operation by combining a FileLock on the workspace lock file
 * with a sidecar file (the lock path plus .operation) that stores the operation's enum name. Lock
 * takes the file lock and writes the name; if the lock is taken, it reads the holder's name and
 * returns it, so a result of None means success. Unlock deletes the sidecar, then releases the
 * file lock, and logs any error instead of throwing.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    public class WorkspaceOperationLock
    {
        const string OPERATION_FILENAME_SUFFIX = ".operation";
        const string WORKSPACE_LOCK_FILENAME_SUFFIX = "plastic.lck";

        public WorkspaceOperationLock(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            string sPath = GetLockFilePath(mWkInfo);

            // Construction opens no files; only Lock and Unlock touch the disk.
            mFileLock = new FileLock(sPath);
            mOperationNamePath = sPath + OPERATION_FILENAME_SUFFIX;
        }

        public LockingOperationType Lock(LockingOperationType newOperationType)
        {
            bool bResult = mFileLock.Lock();

            if (!bResult)
            {
                LockingOperationType existingOperationType =
                    GetExistingLockOperation();

                mLog.ErrorFormat(
                    "Error trying to lock file {0}. Locked by process {1}",
                    GetLockFilePath(mWkInfo),
                    LockingOperationName.Get(existingOperationType));

                return existingOperationType;
            }

            // The name is written only after the lock is held, so a reader in that gap finds an
            // empty or missing name, which GetExistingLockOperation handles.
            SetExistingLockOperation(newOperationType);

            return LockingOperationType.None;
        }

        public void Unlock()
        {
            // The inner finally releases the lock even when deleting the sidecar throws; either
            // failure is then only logged.
            try
            {
                // First delete operation file
                try
                {
                    if (File.Exists(mOperationNamePath))
                        File.Delete(mOperationNamePath);
                }
                finally
                {
                    // Then release the lock
                    mFileLock.Unlock();
                }
            }
            catch (Exception ex)
            {
                mLog.WarnFormat(
                    "Error trying to remove lock file {0}. {1}",
                    GetLockFilePath(mWkInfo),
                    ex.Message);
            }
        }

        LockingOperationType GetExistingLockOperation()
        {
            // Because of OpenOrCreate, a missing sidecar is created empty and reads as empty text,
            // which leads to the fallback below.
            using (StreamReader sr = new StreamReader(
                       new FileStream(mOperationNamePath, FileMode.OpenOrCreate,
                           FileAccess.Read, FileShare.Read)))
            {
                string opType = sr.ReadToEnd();

                try
                {
                    // This is a case-sensitive parse of the name that SetExistingLockOperation
                    // wrote.
                    return (LockingOperationType)Enum.Parse(
                        typeof(LockingOperationType), opType, false);
                }
                catch
                {
                    // Ignoring exception
                }

                // An empty or unknown name still means the lock is held (the holder may not have
                // written its operation yet). None would read as the lock taken, so the workspace
                // tree operation is named instead.
                return LockingOperationType.WorkspaceTree;
            }
        }

        void SetExistingLockOperation(LockingOperationType operationType)
        {
            using (StreamWriter sw = new StreamWriter(
                       new FileStream(mOperationNamePath, FileMode.Create,
                           FileAccess.Write, FileShare.None)))
            {
                // StreamWriter.Write writes the enum's name through ToString, which is the form
                // Enum.Parse reads back.
                sw.Write(operationType);
            }
        }

        static string GetLockFilePath(WorkspaceInfo wkInfo)
        {
            return WorkspaceConfigFile.GetPlasticWkConfigFile(wkInfo, WORKSPACE_LOCK_FILENAME_SUFFIX);
        }

        WorkspaceInfo mWkInfo;
        readonly string mOperationNamePath;
        volatile FileLock mFileLock = null;

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceOperationLock");
    }
}
