/*
 * Base for client replication operations. It resolves a replication handler for a server, tracks
 * one transaction id, polls the handler for status and relays progress text to an optional
 * notifier. Subclasses call InitReplHandler and SetTrId before WaitLoop, because the polling uses
 * ReplHandler and mTrId. mLock guards the shared status and the finished and canceled flags, so
 * GetStatus, Cancel and the wait loop see consistent values. The call context captured at setup is
 * put back by cancellation on a thread that lacks one.
 */
using System;
using System.Threading;

using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Replication
{
    public class ReplicationOperation
    {
        protected IReplicationHandler ReplHandler { get { return mReplHandler; } }
        public string Server { get { return mServer; } }

        public ReplicationOperation(ICmdNotifier notifier)
        {
            mCmdNotifier = notifier;
        }

        protected void NotifyMessage(string msg)
        {
            if (mCmdNotifier == null)
                return;

            mCmdNotifier.NotifyMessage(msg);
        }

        protected void InitReplHandler(
            string server)
        {
            // Captures the current call context so DoCancel can reinstate it later.
            mCtx = CmCallContext.Current.Get();

            // mServer keeps the name as passed in, so Server reports that name and not the
            // dedicated server the handler is obtained for.
            mServer = server;

            server = CmConnection.Get().
                GetDedicatedServer(server);

            mReplHandler = CmConnection.Get().
                GetReplicationHandler(server);
        }

        protected void SetTrId(Guid trId)
        {
            mCtx = CmCallContext.Current.Get();
            mTrId = trId;
        }

        protected Guid TrId { get { return mTrId; } }

        /// <summary>
        /// While the operation runs, the stored status is returned as is, which is null until one
        /// is set. Once it has finished, a missing status is created, and any status other than
        /// Error or OperationAbandoned is overwritten with OperationFinished.
        /// </summary>
        public virtual ReplicationStatus GetStatus()
        {
            lock (mLock)
            {
                if (!IsRunningOperation())
                {
                    if (mStatus == null)
                        mStatus = new ReplicationStatus();

                    if (mStatus.Status == EnumReplicationStatus.OperationAbandoned ||
                        mStatus.Status == EnumReplicationStatus.Error)
                        return mStatus;

                    mStatus.Status = EnumReplicationStatus.OperationFinished;
                }

                return mStatus;
            }
        }

        protected void SetStatus(
            ReplicationStatus status)
        {
            lock (mLock)
            {
                mStatus = status;
            }
        }

        protected void Finish()
        {
            if (ReplHandler == null)
                return;

            ReplHandler.Finish(mTrId);
        }

        public virtual void Cancel()
        {
            // The status and the canceled flag are set first so WaitLoop stops on its next pass.
            // The server-side cancel is sent only once a handler and a transaction id exist.
            DoCancel();

            SetOperationAsCanceled();

            if (mReplHandler == null)
                return;

            if (mTrId == Guid.Empty)
                return;

            mReplHandler.Cancel(mTrId);
        }

        protected void DoCancel()
        {
            // Restores the captured context when this thread has none.
            if (!CmCallContext.Current.IsInitialized())
                CmCallContext.Current.Set(mCtx);

            if (mStatus == null)
                mStatus = new ReplicationStatus();

            mStatus.Status = EnumReplicationStatus.OperationAbandoned;
        }

        protected ReplicationStatus WaitLoop(
            EnumReplicationStatus finalStatus)
        {
            bool bFinished;

            // The polling delay starts at 100 ms and grows by 50 ms per pass up to
            // mStatusUpdateInterval: 100, 150, 200 and so on, reaching 2000 on the 39th pass.
            int ms = 100;

            ReplicationStatus lastStatus = null;

            do
            {
                Thread.Sleep(ms);

                ms += 50;

                if (ms > mStatusUpdateInterval)
                    ms = mStatusUpdateInterval;

                // A user cancel ends the loop before the next poll, so lastStatus is still null if
                // it happens on the first pass.
                if (IsCanceledByUser())
                {
                    break;
                }

                // The fresh handler status goes through SetStatus and then GetStatus so that
                // GetStatus's finished-operation rules apply to what is shown.
                SetStatus(ReplHandler.GetStatus(
                    mTrId, ReplicationStatus.RequestSource.Client));

                ReplicationStatus status = GetStatus();

                if (mCmdNotifier != null)
                    mCmdNotifier.DisplayObject(status);

                if (status.Progress > 0)
                {
                    string progressUnit = "%";
                    // This comparison depends on the enum order: the fetch statuses, up to
                    // FetchingFinished, report progress as an object count, later ones as a
                    // percentage.
                    if (status.Status <= EnumReplicationStatus.FetchingFinished)
                    {
                        progressUnit = "objects";
                    }

                    string progressMsg = string.Format(
                        "{0}. {1} {2}",
                        status.Status.ToString(),
                        status.Progress,
                        progressUnit);

                    // At FetchingFinished the generic text is replaced by the metadata transfer
                    // message.
                    if (status.Status ==
                        EnumReplicationStatus.FetchingFinished)
                    {
                        progressMsg = Progress.GetMetadataTransferProgress(
                            status);
                    }

                    NotifyMessage(progressMsg);
                }
                else
                    NotifyMessage(string.Format("{0}", status.Status.ToString()));

                lastStatus = status;

                // Error and OperationAbandoned end the loop as well as the expected final status,
                // and the last status seen is returned for the caller to inspect.
                bFinished = status.Status == finalStatus ||
                    status.Status ==
                        EnumReplicationStatus.Error ||
                    status.Status ==
                        EnumReplicationStatus.OperationAbandoned;

            }
            while (!bFinished);

            return lastStatus;
        }

        protected void SetOperationAsStarted()
        {
            lock (mLock)
            {
                mbFinishedOperation = false;
            }
        }

        protected void SetOperationAsFinished()
        {
            lock (mLock)
            {
                mbFinishedOperation = true;
            }
        }

        protected bool IsRunningOperation()
        {
            lock (mLock)
            {
                return !mbFinishedOperation;
            }
        }

        void SetOperationAsCanceled()
        {
            lock (mLock)
            {
                mbCanceledByUser = true;
            }
        }

        protected bool IsCanceledByUser()
        {
            lock (mLock)
            {
                return mbCanceledByUser;
            }
        }

        string mServer;

        /// <summary>
        /// Upper bound, in milliseconds, for the polling delay in WaitLoop.
        /// </summary>
        int mStatusUpdateInterval = 2000;

        IReplicationHandler mReplHandler = null;

        /// <summary>
        /// Guid.Empty means no transaction is set yet, and Cancel then skips the server-side
        /// cancel.
        /// </summary>
        Guid mTrId = Guid.Empty;

        CmCallContext mCtx;

        protected ReplicationStatus mStatus;
        protected object mLock = new object();
        bool mbFinishedOperation = false;
        bool mbCanceledByUser = false;
        protected ICmdNotifier mCmdNotifier;

        static class Progress
        {
            internal static string GetMetadataTransferProgress(
                ReplicationStatus status)
            {
                string prefix = "Metadata transfer";

                // Values up to 100 are shown as a percentage and larger ones as a size. When
                // CreatedAttributeReals equals 101, the size is followed by " / " and CreatedACLs
                // as a size.
                if (status.Progress <= 100)
                {
                    return string.Format(
                        "{0}. {1} %", prefix, status.Progress);
                }

                if (status.Info != null &&
                    status.Info.CreatedAttributeReals == 101)
                {
                    return string.Format(
                        "{0}. {1}",
                        prefix,
                        SizeConverter.ConvertToSizeString(status.Progress) +
                        " / " + SizeConverter.ConvertToSizeString(status.Info.CreatedACLs));
                }

                return string.Format(
                    "{0}. {1}",
                    prefix,
                    SizeConverter.ConvertToSizeString(status.Progress));
            }
        }
    }
}
