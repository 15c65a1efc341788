/*
 * Runs a queue of branch replications one after another on a background waiter and reports them to
 * the workspace window. Replicate stores the list and starts ReplicatePendingBranches, whose
 * worker loop walks mCurrentReplicationDataIndex through the list while a loop delegate refreshes
 * progress every 250 ms. When the worker stops, on success or at the first exception, the
 * after-operation delegate ends the progress and refreshes views. Skip and Retry resume the loop
 * from the index where it stopped. The list and the index are shared by the UI and worker threads
 * and are guarded by locking the list.
 */
#region

using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Replication;
using Codice.Client.Common;
using Codice.Client.Common.Encryption;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.LogWrapper;
using PlasticGui;

#endregion

namespace PlasticGui.WorkspaceWindow.Replication
{
    public class ReplicationRunner : IReplicationOperation
    {
        public ReplicationRunner(IWorkspaceWindow window, bool isLaunchedFromSyncView)
        {
            mWindow = window;
            mIsLaunchedFromSyncView = isLaunchedFromSyncView;
        }

        /// <summary>
        /// Cancels only the branch operation currently running; does nothing before the first one
        /// starts.
        /// </summary>
        public void Cancel()
        {
            if (mReplicationOperation == null)
                return;

            mReplicationOperation.Cancel();
        }

        /// <summary>
        /// Moves past the entry whose replication stopped and resumes with the next one.
        /// </summary>
        public void Skip()
        {
            IncreaseCurrentReplicationIndex();

            ReplicatePendingBranches();
        }

        /// <summary>
        /// Replaces the entry at the current index, which is the one that stopped, then runs it
        /// again followed by the rest.
        /// </summary>
        public void Retry(BranchReplicationData replicationData)
        {
            SetCurrentReplicationData(replicationData);

            ReplicatePendingBranches();
        }

        /// <summary>
        /// True only when some entry follows the current one. With three entries it is true at
        /// index 0 or 1 and false at index 2.
        /// </summary>
        public bool IsSkipOptionAvailable()
        {
            lock (mReplicationDatas)
            {
                return mReplicationDatas.Count > 1
                    && mCurrentReplicationDataIndex < mReplicationDatas.Count - 1;
            }
        }

        public void Replicate(List<BranchReplicationData> replicationDatas)
        {
            mLog.Info("Starting the replica operation...");

            // Nothing starts if the window reports another operation in progress.
            if (mWindow.CheckOperationInProgress())
                return;

            mWindow.ShowReplicationProgress(this);

            mReplicationDatas = replicationDatas;

            ReplicatePendingBranches();
        }

        void ReplicatePendingBranches()
        {
            bool hasPullOperations = false;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(PLASTIC_THREAD_UPDATE_INTERVAL);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // An exception leaves the loop without advancing the index, so the failed
                    // entry stays current for the error report, Skip and Retry.
                    while (mCurrentReplicationDataIndex < mReplicationDatas.Count)
                    {
                        BranchReplicationData replicationData = 
                            GetCurrentReplicationData();

                        // Entries given only by GUID get their BranchInfo loaded from the source
                        // repository before replicating.
                        if (replicationData.BranchInfo == null)
                        {
                            replicationData.BranchInfo = Plastic.API.GetBranchInfo(
                                replicationData.SourceRepSpec,
                                replicationData.GUID);
                        }

                        // A new operation is created per branch and kept in the field, so Cancel
                        // and progress updates act on the branch being replicated.
                        mReplicationOperation = new DirectReplicationOperation(null);
                        Plastic.API.RunReplica(
                            (DirectReplicationOperation)mReplicationOperation,
                            replicationData);

                        if (replicationData.Type != ReplicationType.Push)
                            hasPullOperations = true;

                        IncreaseCurrentReplicationIndex();
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        // An exception that the encryption handling deals with ends here; that
                        // handling has either restarted replication or already reported its own
                        // error.
                        if (HandleException(waiter.Exception))
                            return;

                        ReplicationStatus errorStatus = new ReplicationStatus();
                        errorStatus.Status = EnumReplicationStatus.Error;
                        errorStatus.ErrorException = waiter.Exception;

                        EndProgress(GetCurrentReplicationData(), errorStatus);
                        return;
                    }

                    // Reports the status of the last operation run against the last entry, since
                    // the index is now past the end.
                    EndProgress(
                        GetCurrentReplicationData(),
                        mReplicationOperation.GetStatus());

                    if (mIsLaunchedFromSyncView)
                        mWindow.RefreshView(ViewType.SyncView);

                    // The branch, changeset, label and branch explorer views refresh only when at
                    // least one entry was not a push.
                    if (!hasPullOperations)
                        return;

                    mWindow.RefreshView(ViewType.BranchesView);
                    mWindow.RefreshView(ViewType.ChangesetsView);
                    mWindow.RefreshView(ViewType.LabelsView);
                    mWindow.RefreshView(ViewType.BranchExplorerView);
                },
                /*runInLoopDelegate*/ delegate
                {
                    UpdateProgress(GetCurrentReplicationData());
                });
        }

        /// <summary>
        /// Handles a failure that needs server encryption configured. The admin server is the
        /// source for a push and the destination otherwise, and the target is the other side.
        /// Encryption is set to Aes128 for the target only if the user is an admin of the admin
        /// server and the password dialog returns a result. Replication then restarts at the failed
        /// entry, because its index was never advanced. A failure while setting encryption is
        /// reported here and still counts as handled. Returns false when the exception is left to
        /// the caller.
        /// </summary>
        bool HandleException(Exception exception)
        {
            if (!MissingEncryptionConfigurationChecker.IsServerEncryptionNeededException(exception))
                return false;

            BranchReplicationData replicationData = GetCurrentReplicationData();
            string adminServer = replicationData.Type == ReplicationType.Push ?
                replicationData.SourceRepSpec.Server : replicationData.DestinationRepSpec.Server;
            if (!MissingEncryptionConfigurationChecker.IsAdminUser(adminServer))
                return false;

            string targetServer = replicationData.Type == ReplicationType.Push ?
                replicationData.DestinationRepSpec.Server : replicationData.SourceRepSpec.Server;

            EncryptionConfigurationDialogData encryptionData =
                mWindow.RequestEncryptionPassword(targetServer);

            if (!encryptionData.Result)
                return false;

            try
            {
                CmConnection.Get().GetInfoHandler(adminServer).SetServerEncryption(
                    targetServer, EnumCompressionType.Aes128, encryptionData.EncryptedPassword);
            }
            catch (Exception ex)
            {
                ReplicationStatus errorStatus = new ReplicationStatus();
                errorStatus.Status = EnumReplicationStatus.Error;
                errorStatus.ErrorException = ex;

                EndProgress(GetCurrentReplicationData(), errorStatus);
                return true;
            }

            ReplicatePendingBranches();

            return true;
        }

        void UpdateProgress(BranchReplicationData replicationData)
        {
            if (mReplicationOperation == null)
                return;

            if (replicationData == null ||
                replicationData.BranchInfo == null)
                return;

            // The position shown is one-based, so index 0 of 3 entries reads as 1 of 3.
            mWindow.RefreshReplicationProgress(
                replicationData,
                mReplicationOperation.GetStatus(),
                mCurrentReplicationDataIndex + 1,
                mReplicationDatas.Count);
        }

        void EndProgress(BranchReplicationData replicationData, ReplicationStatus replicationStatus)
        {
            UpdateProgress(replicationData);

            mWindow.EndReplicationProgress(replicationStatus);
        }

        BranchReplicationData GetCurrentReplicationData()
        {
            lock (mReplicationDatas)
            {
                // Once the loop has passed the end, the last entry is returned so the final report
                // still has data.
                if (mCurrentReplicationDataIndex >= mReplicationDatas.Count)
                    return mReplicationDatas[mReplicationDatas.Count - 1];

                return mReplicationDatas[mCurrentReplicationDataIndex];
            }
        }

        void SetCurrentReplicationData(BranchReplicationData replicationData)
        {
            lock (mReplicationDatas)
            {
                mReplicationDatas[mCurrentReplicationDataIndex] = replicationData;
            }
        }

        void IncreaseCurrentReplicationIndex()
        {
            lock (mReplicationDatas)
            {
                mCurrentReplicationDataIndex++;
            }
        }

        List<BranchReplicationData> mReplicationDatas;
        ReplicationOperation mReplicationOperation;
        int mCurrentReplicationDataIndex = 0;
        readonly int PLASTIC_THREAD_UPDATE_INTERVAL = 250;
        readonly bool mIsLaunchedFromSyncView;

        readonly IWorkspaceWindow mWindow;

        static readonly ILog mLog = LogManager.GetLogger("ReplicaOperation");
    }
}
