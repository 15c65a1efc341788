/*
 * Exports a replication package from a source repository into a local file. The source server
 * first prepares package data for a changeset range. Once fetching has finished,
 * ReplicateCreatePackage downloads the metadata and then the data into packageFile. The status is
 * switched to IntroducingData before the data download, and the GetStatus and Cancel overrides use
 * that state to report progress and cancel through the package creator instead of the base class.
 */
using System;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Replication;

namespace Codice.Client.BaseCommands.Replication
{
    public class ExportPackageOperation : ReplicationOperation
    {
        //Metadata creation variables
        ReplicateCreatePackage mPackageCreator;

        public ExportPackageOperation(ICmdNotifier notifier) : base(notifier)
        {
        }

        /// <summary>
        /// srcCset and endCset become the package's start and end changesets. bFetchACLs controls
        /// whether ACLs are included.
        /// </summary>
        public void Run(
            RepositoryInfo srcRepInfo,
            Guid srcBranch,
            long srcCset,
            long endCset,
            bool bFetchACLs,
            string packageFile)
        {
            SetOperationAsStarted();

            try
            {
                InitReplHandler(srcRepInfo.Server);
                ReplicationParameters pars = new ReplicationParameters();
                pars.FetchAcls = bFetchACLs;
                pars.StartChangeset = srcCset;
                pars.EndChangeset = endCset;
                pars.CreatePackage = true;

                // Unlike the direct replication, this transaction id is stored only on the
                // operation; the finally still clears the call context's current transaction.
                Guid trid = ReplHandler.StartGetPackage(srcRepInfo, srcBranch, pars);
                SetTrId(trid);

                // Waits until the server finishes fetching. An Error status is rethrown, while an
                // abandoned operation returns without creating the package.
                ReplicationStatus result = WaitLoop(
                    EnumReplicationStatus.FetchingFinished);
                if (result.Status == EnumReplicationStatus.Error)
                    throw result.ErrorException;
                if (result.Status == EnumReplicationStatus.OperationAbandoned)
                    return;

                //Metadata creation steup
                mPackageCreator = new ReplicateCreatePackage(srcRepInfo, mCmdNotifier);

                //Metadata creation task
                mPackageCreator.DownloadRemotePackage(TrId, ReplHandler, packageFile);

                //So we treat it as introducing data and can show the progress
                result.Status = EnumReplicationStatus.IntroducingData;
                SetStatus(result);

                //Metadata creation side task
                mPackageCreator.DownloadData(packageFile);
            }
            catch (Exception)
            {
                // Any failure, including a rethrown server error, cancels before propagating.
                Cancel();
                throw;
            }
            finally
            {
                SetOperationAsFinished();
                CmCallContext.Current.CleanCurrentTransaction();
            }
        }

        /// <summary>
        /// Progress is overridden only during IntroducingData, with the package creator's value. A
        /// null, finished or abandoned status is returned unchanged.
        /// </summary>
        public override ReplicationStatus GetStatus()
        {
            ReplicationStatus status = base.GetStatus();

            if (status == null ||
                status.Status == EnumReplicationStatus.OperationFinished ||
                status.Status == EnumReplicationStatus.OperationAbandoned)
                return status;

            if (status.Status == EnumReplicationStatus.IntroducingData)
            {
                status.Progress = mPackageCreator.GetProgress();
            }

            return status;
        }

        /// <summary>
        /// A null status means there is nothing to cancel.
        /// </summary>
        public override void Cancel()
        {
            ReplicationStatus status = base.GetStatus();

            if (status == null)
                return;

            //Metadata creation task
            lock (mLock)
            {
                // During the data download, the check happens under mLock. DoCancel and the
                // package creator's Cancel are used instead of base.Cancel.
                if (status.Status == EnumReplicationStatus.IntroducingData)
                {
                    DoCancel();

                    //Metadata creation task
                    mPackageCreator.Cancel();
                    return;
                }
            }

            base.Cancel();
        }
    }
}
