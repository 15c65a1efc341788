/*
 * Serializes access to a workspace's trees across processes through a FileLock, by default on
 * "plastic.trees.lck" in the workspace configuration folder. AcquireLock polls the lock every 15
 * ms until it succeeds or maxWaitTime ms have passed. On timeout it throws a CmClientException
 * with the "BUSY_WORKSPACE" key and the workspace path. ReleaseLock unlocks and logs, at debug
 * level, a lock file that is already gone or any other I/O error, instead of throwing.
 */
using System;
using System.IO;
using System.Threading;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    public class WorkspaceTreeMultiProcessLock
    {
        public WorkspaceTreeMultiProcessLock(WorkspaceInfo wkInfo, string lockFilePath)
        {
            mWkInfo = wkInfo;
            mLockFilePath = lockFilePath;

            mFsLock = new FileLock(mLockFilePath);
        }

        internal WorkspaceTreeMultiProcessLock(WorkspaceInfo wkInfo) :
            this(wkInfo, WorkspaceConfigFile.GetPlasticWkConfigFile(wkInfo, TREES_LOCK_FILE))
        {
        }

        public void AcquireLock(int maxWaitTime)
        {
            int startTime = Environment.TickCount;
            // The do-while makes at least one attempt, even when maxWaitTime is zero.
            do
            {
                if (mFsLock.Lock())
                    return;

                mLog.DebugFormat("The trees cannot be locked for workspace '{0}'.", mWkInfo.ClientPath);

                Thread.Sleep(DELAY_BETWEEN_LOCK_IN_MS);
            }
            while (Environment.TickCount < startTime + maxWaitTime);

            throw new Codice.Client.Common.CmClientException("BUSY_WORKSPACE", mWkInfo.ClientPath);
        }

        public void ReleaseLock()
        {
            try
            {
                mFsLock.Unlock();
            }
            catch (FileNotFoundException)
            {
                mLog.DebugFormat("The lock '{0}' has been removed at the same time on a different process.", mLockFilePath);
            }
            catch (IOException ex)
            {
                mLog.DebugFormat("Error trying to remove the trees lock for workspace '{0}'. Error: {1}",
                    mWkInfo.ClientPath, ex.Message);
            }
        }

        const string TREES_LOCK_FILE = "plastic.trees.lck";
        const int DELAY_BETWEEN_LOCK_IN_MS = 15;

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceDataStore");

        readonly WorkspaceInfo mWkInfo;
        readonly string mLockFilePath;
        readonly FileLock mFsLock;
    }
}
