/*
 * Imports a replication package file into a destination repository. Run checks that the file
 * exists and creates the import helper. It then starts an import transaction, uploads the package
 * metadata and asks the server to import it. After waiting for PushingFinished, it sends the data
 * part through ReplicateImportPackage. Cancel and Run coordinate through mLock and two flags. A
 * cancel that arrives before the transaction is committed only marks the status abandoned, while a
 * later one goes through base.Cancel.
 */
using System;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization.Replication;

namespace Codice.Client.BaseCommands.Replication
{
    public class ImportPackageOperation : ReplicationOperation
    {
        /// <summary>
        /// Created in Run before the transaction flag is set. Cancel, GetStatus and the final Close
        /// all use it.
        /// </summary>
        ReplicateImportPackage mImport;
        /// <summary>
        /// Set under mLock just before the import transaction starts. Cancel reads it to choose
        /// between marking the status abandoned and calling base.Cancel.
        /// </summary>
        bool mbInitializedTransaction = false;
        /// <summary>
        /// Set by Cancel. Run checks it before starting the transaction and again after the data is
        /// sent, skipping Finish when it is set.
        /// </summary>
        bool mbCancelled = false;


        public ImportPackageOperation(ICmdNotifier notifier) : base(notifier)
        {
        }

        public void Run(
            RepositoryInfo dstRepInfo,
            string packageMetadataFile,
            EnumReplicationSEIDTranslationMode translationMode,
            SEIDTranslationTable translationTable)
        {
            // A missing file throws before the operation is marked as started.
            if (!File.Exists(packageMetadataFile))
            {
                throw new CmClientException("ERROR_REPLICATE_PACKAGE_DOESNT_EXIST", packageMetadataFile);
            }

            SetOperationAsStarted();

            try
            {
                InitReplHandler(dstRepInfo.Server);

                mImport = new ReplicateImportPackage(dstRepInfo, ReplHandler, mCmdNotifier);

                // The lock makes the cancelled check and the flag set atomic against Cancel, so
                // each cancel lands on exactly one side: abandoned before the transaction, or
                // base.Cancel after it.
                lock (mLock)
                {
                    if (mbCancelled)
                    {
                        SetCancelledStatus();
                        return;
                    }

                    mbInitializedTransaction = true;
                }

                ReplicationImportPackageImpl(dstRepInfo,
                    packageMetadataFile, translationMode, translationTable);
            }
            finally
            {
                SetOperationAsFinished();
            }
        }

        /// <summary>
        /// During IntroducingData, progress comes from the import helper. A null or finished status
        /// is returned unchanged.
        /// </summary>
        public override ReplicationStatus GetStatus()
        {
            ReplicationStatus status = base.GetStatus();

            if (status == null || status.Status == EnumReplicationStatus.OperationFinished)
                return status;

            if (status.Status == EnumReplicationStatus.IntroducingData)
            {
                status.Progress = mImport.GetProgress();
            }

            return status;
        }

        void ReplicationImportPackageImpl(
            RepositoryInfo dstRepInfo,
            string packageFile,
            EnumReplicationSEIDTranslationMode translationMode,
            SEIDTranslationTable translationTable)
        {
            // Used only for the upload timing message. For example, a start of 1000 and a
            // TickCount of 3500 after the upload report "2500 ms".
            int startTickCount = Environment.TickCount;

            try
            {
                Guid trid = ReplHandler.StartImportPackage(dstRepInfo.Id);
                SetTrId(trid);

                UploadPackage(trid, packageFile);

                NotifyMessage(string.Format("Time uploading metadata package {0} ms",
                    Environment.TickCount - startTickCount));

                CmCallContext.Current.SetCurrentTransaction(trid);

                // TimeSpan.Zero.Ticks passes 0 for the last argument.
                ReplHandler.ImportPackage(
                    dstRepInfo.Id, translationMode, translationTable, TimeSpan.Zero.Ticks);

                // Waits for the server-side metadata import. An Error status is rethrown, while an
                // abandoned operation returns with no data sent.
                ReplicationStatus status = WaitLoop(
                    EnumReplicationStatus.PushingFinished);

                if (status.Status == EnumReplicationStatus.Error)
                    throw status.ErrorException;
                if (status.Status == EnumReplicationStatus.OperationAbandoned)
                    return;

                //Data import step start
                status.Progress = 0;
                // Status fields are switched before SendData, so GetStatus starts reading progress
                // from the import helper at 0.
                status.Status = EnumReplicationStatus.IntroducingData;

                mImport.SendData(trid, packageFile);
                //Data import step end

                if (mbCancelled)
                    return;

                Finish();
            }
            catch (Exception)
            {
                // Any failure cancels the import and then propagates.
                Cancel();
                throw;
            }
            finally
            {
                // Runs on every exit from the transaction phase: the import helper is closed and
                // the call context's current transaction is cleared.
                mImport.Close();
                CmCallContext.Current.CleanCurrentTransaction();
            }
        }

        /// <summary>
        /// Always cancels the import helper if one exists, under mLock.
        /// </summary>
        public override void Cancel()
        {
            lock (mLock)
            {
                mbCancelled = true;

                if (mImport != null)
                    mImport.Cancel();

                // Before the transaction is committed, the status is marked abandoned instead of
                // cancelling a transaction that does not exist.
                if (!mbInitializedTransaction)
                {
                    SetCancelledStatus();
                    return;
                }
            }

            base.Cancel();
        }

        /// <summary>
        /// Creates a status object when none exists, so GetStatus callers see OperationAbandoned.
        /// </summary>
        void SetCancelledStatus()
        {
            if (mStatus == null)
                mStatus = new ReplicationStatus();

            mStatus.Status = EnumReplicationStatus.OperationAbandoned;
        }

        /// <summary>
        /// Reads the metadata size from the package file and closes the reader. It then uploads the
        /// file with that size to the given transaction.
        /// </summary>
        void UploadPackage(Guid trId, string packageFile)
        {
            BasePackageReader packageReader = new BasePackageReader(packageFile);
            uint uPackageMetadataSize = packageReader.GetPackageMetadataSize();
            packageReader.Close();

            PackageIO.UploadRemotePackage(trId, ReplHandler, packageFile, uPackageMetadataSize, false, null);
        }
    }
}
