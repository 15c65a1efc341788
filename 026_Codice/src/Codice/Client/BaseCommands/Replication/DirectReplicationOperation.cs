/*
 * Runs a direct server-to-server replication, either a push or a fetch, or previews the changesets
 * pending between two repositories. Run rejects replicating a repository onto itself and swaps the
 * roles of the two repositories for hydrate. It then rewrites "localhost" in the remote
 * repository, picks credentials and creates the replication handler on the server that drives the
 * operation. After starting the transaction it waits for DataWritten through the base class's
 * status loop. Status, transaction id, cancellation and the started/finished markers all live in
 * the ReplicationOperation base.
 */
using System;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Client.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Replication
{
    public class DirectReplicationOperation : ReplicationOperation
    {
        public DirectReplicationOperation(
            ICmdNotifier notifier) : base(notifier)
        {
        }

        public void Run(
            RepositoryInfo srcRepInfo,
            BranchInfo srcBranchInfo,
            RepositoryInfo dstRepInfo,
            Credentials auth,
            FetchOptions fetchOptions,
            EnumReplicationSEIDTranslationMode translationMode,
            SEIDTranslationTable translationTable,
            bool bFetch)
        {
            // Fails before the operation is marked as started, leaving an Error status behind.
            CheckNotSameRepository(srcRepInfo, dstRepInfo);

            // With Hydrate, the two repositories trade places before anything else. Every later
            // step therefore works on the swapped pair: the localhost rewrite, the remote server
            // choice and where the handler is created.
            if (IsHydrate(fetchOptions))
            {
                RepositoryInfo tmp = srcRepInfo;
                srcRepInfo = dstRepInfo;
                dstRepInfo = tmp;
            }

            // Only the repository on the remote side is adjusted. For example, a fetch from
            // "localhost:8087" becomes "<machine name>:8087", so the driving server does not
            // resolve localhost to itself.
            if (bFetch)
                srcRepInfo = AdjustRepository(srcRepInfo);
            else
                dstRepInfo = AdjustRepository(dstRepInfo);

            // Despite its name, this is the remote server: the source for a fetch and the
            // destination for a push. The credentials and the SSL contact check are aimed at it.
            string destinationServer = bFetch ? srcRepInfo.Server : dstRepInfo.Server;

            // For tube servers the caller's credentials are replaced by ones built by
            // TubeCredentials.
            if (TubeCredentials.IsTubeServer(destinationServer))
                auth = TubeCredentials.Build();

            SetOperationAsStarted();

            try
            {
                // The handler lives on the local side of the operation: the destination's server
                // for a fetch and the source's server for a push.
                if (bFetch)
                    InitReplHandler(dstRepInfo.Server);
                else
                    InitReplHandler(srcRepInfo.Server);

                Guid trid;

                try
                {
                    // Cloud servers skip the contact step.
                    if (!CmConnection.Get().GetBuildPlasticServer().
                        FromString(destinationServer).IsCloud)
                        ContactServerToForceSSLCertCheck(destinationServer);

                    if (bFetch)
                    {
                        trid = StartFetch(
                            srcRepInfo,
                            srcBranchInfo,
                            dstRepInfo,
                            auth,
                            fetchOptions,
                            translationMode,
                            translationTable,
                            ReplHandler);
                    }
                    else
                    {
                        trid = ReplHandler.StartPush(
                            srcRepInfo.Id,
                            srcBranchInfo,
                            dstRepInfo,
                            new SerializedCredentials(auth),
                            IsFetchOptionSet(fetchOptions, FetchOptions.FetchAcls),
                            true,
                            translationMode,
                            translationTable);
                    }
                }
                catch (Exception ex)
                {
                    // No transaction id exists yet, so instead of cancelling, the Error status and
                    // its exception are recorded for GetStatus callers before rethrowing.
                    ReplicationStatus status = new ReplicationStatus();
                    status.Status = EnumReplicationStatus.Error;
                    status.ErrorException = ex;
                    SetStatus(status);
                    throw;
                }

                // The id is stored on the operation and set as the call context's current
                // transaction. The outer finally clears it on every exit.
                SetTrId(trid);

                CmCallContext.Current.SetCurrentTransaction(trid);

                try
                {
                    // A user cancel returns quietly, without Finish and without throwing. An Error
                    // status is rethrown and then cancelled by the catch below.
                    ReplicationStatus result = WaitLoop(
                        EnumReplicationStatus.DataWritten);
                    if (IsCanceledByUser())
                        return;
                    if (result.Status == EnumReplicationStatus.Error)
                        throw result.ErrorException;
                    Finish();
                }
                catch (Exception)
                {
                    // Any failure after the transaction started cancels it server-side before the
                    // exception propagates.
                    Cancel();
                    throw;
                }
            }
            finally
            {
                SetOperationAsFinished();
                CmCallContext.Current.CleanTransactionData();
            }
        }

        static bool IsHydrate(FetchOptions fetchOptions)
        {
            return (fetchOptions & FetchOptions.Hydrate) == FetchOptions.Hydrate;
        }

        /// <summary>
        /// Falls back to the older StartFetch overload, which takes only an ACL flag, when the
        /// server reports the newer method as not supported. Hydrate and NoData cannot be expressed
        /// in that overload, so they raise a CmException naming the destination server. Any other
        /// error propagates unchanged.
        /// </summary>
        static Guid StartFetch(
            RepositoryInfo srcRepInfo,
            BranchInfo srcBranchInfo,
            RepositoryInfo dstRepInfo,
            Credentials auth,
            FetchOptions options,
            EnumReplicationSEIDTranslationMode translationMode,
            SEIDTranslationTable translationTable,
            IReplicationHandler replHandler)
        {
            SerializedCredentials cred = new SerializedCredentials(auth);
            try
            {
                return replHandler.StartFetch(
                    srcRepInfo,
                    srcBranchInfo,
                    dstRepInfo.Id,
                    cred,
                    options,
                    translationMode,
                    translationTable);
            }
            catch (Exception ex)
            {
                if (!NotSupportedMethod.IsNotSupportedMethodError(ex))
                    throw;

                if (IsFetchOptionSet(options, FetchOptions.Hydrate))
                {
                    throw new CmException("HYDRATE_NOT_SUPPORTED",
                        dstRepInfo.Server);
                }

                if (IsFetchOptionSet(options, FetchOptions.NoData))
                {
                    throw new CmException("FETCH_WITH_NO_DATA_NOT_SUPPORTED",
                        dstRepInfo.Server);
                }

                return replHandler.StartFetch(
                    srcRepInfo,
                    srcBranchInfo,
                    dstRepInfo.Id,
                    cred,
                    IsFetchOptionSet(options, FetchOptions.FetchAcls),
                    translationMode,
                    translationTable);
            }
        }

        /// <summary>
        /// All bits of option must be present. For example, options FetchAcls|NoData with option
        /// NoData gives true.
        /// </summary>
        static bool IsFetchOptionSet(FetchOptions options, FetchOptions option)
        {
            return (options & option) == option;
        }

        /// <summary>
        /// Only a not-supported error is ignored. Any other failure propagates and aborts Run
        /// through its error-status catch.
        /// </summary>
        void ContactServerToForceSSLCertCheck(string server)
        {
            try
            {
                ReplHandler.ContactServer(server);
            }
            catch (Exception ex)
            {
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    // If the server does not implement contact logic skip it
                    return;
                }

                throw;
            }
        }

        /// <summary>
        /// Unlike Run, this starts no transaction and does not mark the operation started. The
        /// localhost rewrite and the handler placement follow the same push/fetch rules.
        /// </summary>
        public PendingChangesets RunPreview(
            RepositoryInfo srcRepInfo,
            Guid srcBranch,
            RepositoryInfo dstRepInfo,
            Credentials auth,
            bool bFetch)
        {
            CheckNotSameRepository(srcRepInfo, dstRepInfo);

            string destinationServer = bFetch ? srcRepInfo.Server : dstRepInfo.Server;

            if (TubeCredentials.IsTubeServer(destinationServer))
                auth = TubeCredentials.Build();

            if (!bFetch)
            {
                dstRepInfo = AdjustRepository(dstRepInfo);

                InitReplHandler(srcRepInfo.Server);
                return ReplHandler.GetPendingChangesets(
                    srcRepInfo.Id,
                    srcBranch,
                    dstRepInfo,
                    new SerializedCredentials(auth));
            }

            srcRepInfo = AdjustRepository(srcRepInfo);
            InitReplHandler(dstRepInfo.Server);

            // The fetch query runs from the destination's handler, with the destination as local
            // and the source as remote.
            PendingChangesets results = ReplHandler.GetPendingChangesets(
                dstRepInfo.Id,
                srcBranch,
                srcRepInfo,
                new SerializedCredentials(auth));

            // Swapping Incoming and Outgoing re-expresses the result from the source's point of
            // view, matching the push branch's result.
            ChangesetInfo[] temp = results.Incoming;
            results.Incoming = results.Outgoing;
            results.Outgoing = temp;
            return results;
        }

        /// <summary>
        /// Names must match exactly, and servers are compared with ServerLocator.AreSameServer
        /// rather than as plain strings.
        /// </summary>
        void CheckNotSameRepository(RepositoryInfo srcRepInfo, RepositoryInfo dstRepInfo)
        {
            if (srcRepInfo.Name == dstRepInfo.Name &&
                ServerLocator.Get().AreSameServer(srcRepInfo.Server, dstRepInfo.Server))
            {
                ReplicationStatus status = new ReplicationStatus();
                status.Status = EnumReplicationStatus.Error;
                SetStatus(status);
                throw new CmException("ERROR_CANT_REPLICATE_SAME_REPOSITORY");
            }
        }

        /// <summary>
        /// Always clears the explicit server on the object passed in. A server containing
        /// "localhost" anywhere gets every occurrence replaced by the machine name. It comes back
        /// as a new RepositoryInfo with that name set as explicit server, while other servers
        /// return the same object.
        /// </summary>
        RepositoryInfo AdjustRepository(RepositoryInfo repInfo)
        {
            //if it's not a localhost address, no need to do anything
            repInfo.SetExplicitServer(null);

            if (repInfo.Server.IndexOf("localhost") < 0)
                return repInfo;

            //It'd fail while connecting to localhost from a different machine.
            string newFullServerName = repInfo.Server;
            newFullServerName = newFullServerName.Replace("localhost", CmEnvironment.MachineName);

            RepositoryInfo result = new RepositoryInfo(repInfo.Id, repInfo.Name, newFullServerName,
                repInfo.GUID, repInfo.Owner);
            result.SetExplicitServer(newFullServerName);

            return result;
        }
    }
}
