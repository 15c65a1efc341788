/*
 * Decides whether a failed remote method call should be retried and, if so, how long to wait
 * first. A caller classifies the method with GetMethodRetryType, then on each failure passes that
 * type, the exception and its running retry count to HandleRetry. HandleRetry drops DontRetry
 * methods, checks the exception against known recoverable and socket-level cases, and sleeps for
 * the delay that matches the count. Some socket failures are retried only if the host was recorded
 * through AddRecentConnection within the last minute, using a shared, locked table of host-to-tick
 * entries. NotifySuccess only logs the outcome.
 */
using Codice.LogWrapper;

using PlasticGui;
using PlasticPipe.PlasticProtocol.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using static PlasticPipe.PlasticProtocol.Client.CapabilityNegotiation;
using static PlasticPipe.PlasticProtocol.Client.StartSsl;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.Client
{
    /// <summary>
    /// Holds no per-call state; the only shared state is the recent-connection table, which guards
    /// itself with a lock, and the logger.
    /// </summary>
    public static class InvokeMethodRetry
    {
        /// <summary>
        /// Returns true after sleeping when the caller should attempt the call again, false when it
        /// should give up. retryCount is the number of retries already made for this call; zero
        /// means the first failure, and any nonzero value is passed on as a retry already in
        /// progress, which bypasses the recency check further down. Read and Write behave alike
        /// here; only DontRetry short-circuits.
        /// </summary>
        public static bool HandleRetry(
            RetryType retryType,
            Exception e,
            string methodUrl,
            PlasticServer server,
            DnsResolveNameToIp dnsNameToIp,
            uint retryCount)
        {
            // Methods classified as DontRetry fail on the first error, whatever the exception.
            if (retryType == RetryType.DontRetry)
                return false;

            // Either test can approve a retry; the recoverable-exception check runs first, so a
            // KnownRecoverableException never reaches the socket analysis.
            if (!IsKnownRecoverableException(methodUrl, e, retryCount != 0)
                && !HasToHandleSocketException(
                    methodUrl, e, server, retryCount != 0, dnsNameToIp))
            {
                return false;
            }

            // The delay is picked by position: retryCount 0 waits 2000 ms, 3 waits 10000 ms, 9
            // waits 1000 ms. Ten entries allow at most ten retries, adding up to 29000 ms of
            // waiting if every one is used.
            int[] RETRY_DELAYS_MS = { 2000, 5000, 1000, 10000, 1000, 2000, 1000, 1000, 5000, 1000 };

            // With retryCount 10 or more the index would run past the table, so the call fails
            // here instead.
            if (retryCount >= RETRY_DELAYS_MS.Length)
            {
                mLog.InfoFormat("{0} retried {1} times and still can't connect. Failing. {2}",
                    methodUrl, retryCount, e.Message);
                return false;
            }

            mLog.InfoFormat("{0} waiting {1} ms before retrying the connection",
                methodUrl, RETRY_DELAYS_MS[retryCount]);

            // Blocks the calling thread for the whole delay; the caller regains control only when
            // it is over.
            System.Threading.Thread.Sleep(RETRY_DELAYS_MS[retryCount]);
            return true;
        }

        /// <summary>
        /// Only logs; it does not touch the recent-connection table.
        /// </summary>
        public static void NotifySuccess(string methodUrl, uint retryCount)
        {
            mLog.InfoFormat("{0} success after {1} retries", methodUrl, retryCount);
        }

        /// <summary>
        /// Maps a method name to its retry class by exact, case-sensitive match: "GetPackage" gives
        /// Read, "SendPackage" gives Write, and "getpackage" or any unlisted name gives DontRetry.
        /// </summary>
        public static RetryType GetMethodRetryType(string methodName)
        {
            switch (methodName)
            {
                case "GetChangesetsOnBranch":
                    return RetryType.Read;
                case "ResolveChangeset":
                    return RetryType.Read;
                case "GetUtcTimestamp":
                    return RetryType.Read;
                case "StartImportPackage":
                    return RetryType.Read;
                case "GetStatus":
                    return RetryType.Read;
                case "GetPushedFileRevisions":
                    return RetryType.Read;
                case "GetPackage":
                    return RetryType.Read;
                case "GetBigPackage":
                    return RetryType.Read;
                case "GetObjectData":
                    return RetryType.Read;
                case "GetObjectsData":
                    return RetryType.Read;
                case "NetworkBenchmarkDownload":
                    return RetryType.Read;
                case "ContactServer":
                    return RetryType.Read;
                case "GetRepositoryList":
                    return RetryType.Read;
                case "GetReplicationSyncStatus":
                    return RetryType.Read;
                case "NetworkBenchmarkUpload":
                    return RetryType.Write;
                case "SendPackage":
                    return RetryType.Write;
                case "SendBigPackage":
                    return RetryType.Write;
                case "KeepTransactionAlive":
                    return RetryType.Read;
                case "RestoreTransactionAlive":
                    return RetryType.Read;
                case "ReplicationSetObjectData":
                    return RetryType.Write;
                case "ImportPackage":
                    return RetryType.Write;
                case "Finish":
                    return RetryType.Write;
                case "StartGetPackage":
                    return RetryType.Write;
                case "SetObjectData":
                    return RetryType.Write;
                case "SetObjectsData":
                    return RetryType.Write;
                case "GetRevisionsInfo":
                    return RetryType.Read;
                case "ResolveRevSpec":
                    return RetryType.Read;
                case "GetTriggerList":
                    return RetryType.Read;
                case "GetRepositoryInfo":
                    return RetryType.Read;
                case "GetChangesetTree":
                    return RetryType.Read;
                case "ExecuteSimpleQuery":
                    return RetryType.Read;
            }
            return RetryType.DontRetry;
        }

        /// <summary>
        /// Enum-based counterpart of the string overload. Unlike that overload, any value not named
        /// in a case falls through to Read, so an enum value absent from every case is retried as a
        /// read; refusing a retry requires listing the value explicitly.
        /// </summary>
        public static RetryType GetMethodRetryType(PlasticMethods method)
        {
            switch (method)
            {
                case PlasticMethods.CreateRepository:
                case PlasticMethods.CreateRepositoryWithGuid:
                case PlasticMethods.AddRepository:
                case PlasticMethods.DeleteRepository:
                case PlasticMethods.RenameRepository:
                case PlasticMethods.CreateBranch:
                case PlasticMethods.CreateBranchWithUtcTicks:
                case PlasticMethods.DeleteBranch:
                case PlasticMethods.RenameBranch:
                case PlasticMethods.RepCommitTransaction:
                case PlasticMethods.RepRollbackTransaction:
                case PlasticMethods.UpdateBranchHead:
                case PlasticMethods.CreateTrigger:
                case PlasticMethods.DeleteTrigger:
                case PlasticMethods.UpdateTrigger:
                case PlasticMethods.ExecuteAfterTrigger:
                case PlasticMethods.CreateAttribute:
                case PlasticMethods.DeleteAttribute:
                case PlasticMethods.RenameAttribute:
                case PlasticMethods.CreateMarker:
                case PlasticMethods.CreateMarkerWithUtcTimeTicks:
                case PlasticMethods.DeleteMarker:
                case PlasticMethods.RenameMarker:
                case PlasticMethods.UpdateObject:
                case PlasticMethods.MarkChangeset:
                case PlasticMethods.Unlock:
                case PlasticMethods.MergeTo:
                case PlasticMethods.CheckIn:
                case PlasticMethods.TryCheckIn:
                case PlasticMethods.CheckInChangedTree:
                case PlasticMethods.ArchiveData:
                case PlasticMethods.UnarchiveData:
                case PlasticMethods.DeleteChangeset:
                case PlasticMethods.MoveChangeset:
                case PlasticMethods.ResetRepositoryDateIfEmpty:
                case PlasticMethods.AddLockRule:
                case PlasticMethods.LockItems:
                case PlasticMethods.EditLockedItems:
                case PlasticMethods.ExecuteAdminCommand:
                case PlasticMethods.UpdateLicense:
                case PlasticMethods.AddAttributesToObjects:
                case PlasticMethods.DeleteAttributeFromObject:
                case PlasticMethods.RemoveFilesData:
                case PlasticMethods.RegisterPurgeRequest:
                case PlasticMethods.TryExecutePurge:
                case PlasticMethods.TryUnregisterPurgeRequest:
                case PlasticMethods.SetPermissions:
                case PlasticMethods.RemovePermissions:
                case PlasticMethods.RemoveInheritance:
                case PlasticMethods.AddInheritance:
                case PlasticMethods.ReplaceInheritance:
                case PlasticMethods.SetOwner:
                case PlasticMethods.ActivateUser:
                case PlasticMethods.DeactivateUser:
                case PlasticMethods.CreateReview:
                case PlasticMethods.DeleteReview:
                case PlasticMethods.EditReview:
                case PlasticMethods.CreateComment:
                case PlasticMethods.DeleteComment:
                case PlasticMethods.EditComment:
                case PlasticMethods.CreateCodeReviewComment:
                case PlasticMethods.CreateCodeReviewCommentReply:
                case PlasticMethods.SetCodeReviewCommentAppliedInChangeset:
                case PlasticMethods.CreateSecuredPath:
                case PlasticMethods.UpdateSecuredPath:
                case PlasticMethods.DeleteSecuredPath:
                case PlasticMethods.Cancel:
                case PlasticMethods.FilterBranchesCandidates:
                case PlasticMethods.StartFetch:
                case PlasticMethods.StartPush:
                case PlasticMethods.FwdContactServer:
                case PlasticMethods.FwdInstallServerCertificate:
                case PlasticMethods.FwdSetServerEncryption:
                case PlasticMethods.FwdTryRepCommitTransaction:
                case PlasticMethods.FwdTryRepRollbackTransaction:
                case PlasticMethods.FwdTryGetChangesetInfoByNumber:
                case PlasticMethods.FwdTryExecuteAfterTrigger:
                case PlasticMethods.FwdTryImportPackage:
                case PlasticMethods.FwdTryGetBigPackage:
                case PlasticMethods.FwdTrySendBigPackage:
                case PlasticMethods.FwdTryReplicationSetObjectData:
                case PlasticMethods.FwdTryGetStatus:
                case PlasticMethods.FwdTryCancel:
                case PlasticMethods.FwdTryFinish:
                    // Every value in the group above ends here and is never retried, whatever the
                    // exception.
                    return RetryType.DontRetry;

                case PlasticMethods.GetUtcTimestamp:
                case PlasticMethods.NetworkBenchmarkDownload:
                case PlasticMethods.GetObjectData:
                case PlasticMethods.GetObjectsData:
                case PlasticMethods.GetRepositoryList:
                case PlasticMethods.GetRepositoryInfoByRepId:
                case PlasticMethods.GetRepositoryInfoByName:
                case PlasticMethods.CheckBranchExists:
                case PlasticMethods.GetTriggerList:
                case PlasticMethods.GetFullTriggerList:
                case PlasticMethods.GetTrigger:
                case PlasticMethods.GetLiceseData:
                case PlasticMethods.GetPurgeReport:
                case PlasticMethods.GetPurgeHistory:
                case PlasticMethods.GetRevisionsInfo:
                case PlasticMethods.ResolveRevSpec:
                case PlasticMethods.GetRevisionChildren:
                case PlasticMethods.GetRevisionHistory:
                case PlasticMethods.GetRevisionTree:
                case PlasticMethods.GetItemInfo:
                case PlasticMethods.GetLastItemNames:
                case PlasticMethods.ChangeRevisionType:
                case PlasticMethods.GetBranchExplorer:
                case PlasticMethods.ExecuteSimpleQueries:
                case PlasticMethods.ExecuteQuery:
                case PlasticMethods.GetRevisionMerges:
                case PlasticMethods.ListBindingsFiles:
                case PlasticMethods.DownloadBindingsFiles:
                case PlasticMethods.UploadBindingsFile:
                case PlasticMethods.CalculateAcl:
                case PlasticMethods.IsAdministrator:
                case PlasticMethods.GetSecuredPaths:
                case PlasticMethods.GetSecuredPath:
                case PlasticMethods.GetBranchesCandidates:
                case PlasticMethods.GetBranchesHeads:
                case PlasticMethods.GetExistingCsets:
                case PlasticMethods.GetNewObjectsInfo:
                case PlasticMethods.GetObjectGuid:
                case PlasticMethods.GetObjectIdsFromGuids:
                case PlasticMethods.GetPendingChangesets:
                case PlasticMethods.GetPushedFiles:
                case PlasticMethods.GetReplicationSourcesForObjects:
                    return RetryType.Read;

                case PlasticMethods.NetworkBenchmarckUpload:
                case PlasticMethods.SetObjectData:
                case PlasticMethods.SetObjectsData:
                case PlasticMethods.NotifyCloudTransferredSize:
                    return RetryType.Write;

                case PlasticMethods.GetChangesetsOnBranch:
                case PlasticMethods.ResolveChangeset:
                case PlasticMethods.StartImportPackage:
                case PlasticMethods.GetStatus:
                case PlasticMethods.GetPushedFileRevisions:
                case PlasticMethods.GetPackage:
                case PlasticMethods.ContactServer:
                case PlasticMethods.GetReplicationSyncStatus:
                case PlasticMethods.KeepTransactionAlive:
                case PlasticMethods.RestoreTransactionAlive:
                    return RetryType.Read;

                case PlasticMethods.SendPackage:
                case PlasticMethods.ReplicationSetObjectData:
                case PlasticMethods.ImportPackage:
                case PlasticMethods.Finish:
                case PlasticMethods.StartGetPackage:
                    return RetryType.Write;
            }

            return RetryType.Read;
        }

        /// <summary>
        /// Stores the current Environment.TickCount for host, replacing any earlier entry;
        /// IsLastConnectionRecent later compares against this tick to decide whether certain socket
        /// failures may be retried.
        /// </summary>
        public static void AddRecentConnection(string host)
        {
            mRecentConnections.Add(host);
        }

        /// <summary>
        /// Per-host table of the last recorded tick. One instance is shared through the static
        /// field, so Add and IsLastConnectionRecent serialize on mLock.
        /// </summary>
        class RecentConnections
        {
            internal void Add(string server)
            {
                bool lockTaken = false;
                try
                {
                    // The ref overload sets lockTaken only once the lock is held, so the finally
                    // block releases it only if it was really acquired.
                    Monitor.Enter(mLock, ref lockTaken);

                    // An existing host has its tick overwritten rather than added again, since
                    // Dictionary.Add throws on a duplicate key.
                    if (mRecentConnections.ContainsKey(server))
                        mRecentConnections[server] = Environment.TickCount;
                    else
                        mRecentConnections.Add(server, Environment.TickCount);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(mLock);
                }
            }

            /// <summary>
            /// True when the host has an entry no older than RecentConnectionRange. Example: entry
            /// at tick 100000, now 130000 gives 30000 ms and true; now 170000 gives 70000 ms, logs
            /// the idle time and returns false.
            /// </summary>
            internal bool IsLastConnectionRecent(string server)
            {
                long connectionCreationTick;
                long recentConnectionTimeSpan;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(mLock, ref lockTaken);

                    if (mRecentConnections.TryGetValue(
                        server, out connectionCreationTick))
                    {
                        // Both ticks are milliseconds since system start, so the difference is the
                        // time elapsed since the last Add for this host.
                        recentConnectionTimeSpan = Environment.TickCount - connectionCreationTick;

                        if (recentConnectionTimeSpan >= RecentConnectionRange)
                        {
                            mLog.InfoFormat(
                                "The connection to server {0} was not used during {1} ms",
                                server, recentConnectionTimeSpan);
                        }

                        // The comparison is inclusive, so a span of exactly 60000 ms is logged by
                        // the check above and still counted as recent.
                        return recentConnectionTimeSpan <= RecentConnectionRange;
                    }

                    // A host never recorded counts as not recent, so its socket failures are not
                    // retried unless a retry is already under way.
                    return false;
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(mLock);
                }
            }

            object mLock = new object();

            /// <summary>
            /// Keys are host strings exactly as passed to Add; values are the tick at that moment.
            /// </summary>
            Dictionary<string, long> mRecentConnections = new Dictionary<string, long>();

            const long RecentConnectionRange = 60000L;//1 minute
        }

        /// <summary>
        /// Accepts only KnownRecoverableException, including subclasses since the as cast matches
        /// them; anything else returns false without logging, leaving the decision to
        /// HasToHandleSocketException.
        /// </summary>
        static bool IsKnownRecoverableException(string methodUrl, Exception e, bool bRetryInProgress)
        {
            KnownRecoverableException kre = e as KnownRecoverableException;

            if (kre == null)
                return false;

            // The retry is announced here even though HandleRetry may still give up afterwards
            // when the delay table is exhausted.
            mLog.WarnFormat("Recoverable error detected{0}: {1}. Will retry {2}",
                bRetryInProgress ? " while a retry was still in progress" : string.Empty,
                kre.Message, methodUrl);

            // The inner exception's type and stack trace are logged for diagnosis but do not
            // affect the result.
            if (kre.InnerException != null)
            {
                mLog.ErrorFormat(
                    "Recoverable error's inner exception: {0}", kre.InnerException.GetType());
                mLog.DebugFormat(
                    "Recoverable error's StackTrace: {0}", kre.InnerException.StackTrace);
            }

            return true;
        }

        /// <summary>
        /// Walks the exception from most specific to most generic, unwrapping at most one
        /// AggregateException layer and one IOException layer, and answers whether the failure
        /// looks like a dropped or stale connection worth retrying. StartSslException and
        /// EofException are decided before any unwrapping, so a wrapped one is not recognised by
        /// those two checks.
        /// </summary>
        static bool HasToHandleSocketException(string methodUrl, Exception e, PlasticServer server,
            bool bRetryInProgress, DnsResolveNameToIp dnsNameToIp)
        {
            // SSL start failures are retried only for cloud servers; for any other server the
            // answer is false.
            if (e is StartSslException)
            {
                bool bRetry = server.IsCloud;

                mLog.DebugFormat("HasToHandleSocketException. StartSslException caught." +
                    "{0} retry: {1}.",
                    bRetry ? "Will" : "Aborting",
                    methodUrl);
                return bRetry;
            }

            // An unexpected end of stream is always retried, for any server.
            if (e is Codice.CM.Common.Serialization.PlasticBinaryReader.EofException)
            {
                mLog.DebugFormat("HasToHandleSocketException. EofException caught." +
                    "Will retry: {0}",
                    methodUrl);
                return true;
            }

            // Only the first inner exception is examined; the remaining checks all run against it.
            AggregateException ae = e as AggregateException;

            if (ae != null)
            {
                mLog.DebugFormat("HasToHandleSocketException. " +
                    "AggregateException caught. Inner exception is of type {0}. " +
                    "Examining that instead.", ae.InnerException.GetType());
                e = ae.InnerException;
            }

            if (e is IOException)
            {
                // An IOException without a SocketException inside is treated as non-network and
                // ends the retry.
                if (!(e.InnerException is SocketException))
                {
                    mLog.DebugFormat("HasToHandleSocketException. " +
                        "IOException doesn't wrap a SocketException: {0}. Aborting retry",
                        e.Message);
                    return false;
                }

                // From here on the SocketException inside is analysed, so its error code decides
                // the outcome.
                e = e.InnerException;
            }

            // Negotiation failures follow the same recency rule as unclassified socket errors.
            if (e is CannotNegotiateException)
            {
                mLog.DebugFormat("HasToHandleSocketException. CannotNegotiateException caught." +
                    "Will check retry: {0}",
                    methodUrl);
                return IsLastConnectionRecent(server.Host, methodUrl, mRecentConnections, bRetryInProgress);
            }

            if (!(e is SocketException))
            {
                // Matched by substring of the message, so these non-socket exceptions are retried
                // only when their text contains one of these phrases; the match is case-sensitive.
                if (e.Message.IndexOf("The socket has been shut down") >= 0 ||
                    e.Message.IndexOf("connection reset by peer") >= 0)
                {
                    mLog.DebugFormat("HasToHandleSocketException. " +
                        "Exception is not a SocketException but a 'socket shutdown' has been detected. " +
                        "Probably the connection is super slow and we decide to retry. Actual exception is {0}: {1}",
                        e.GetType(), e.Message);
                    return true;
                }

                mLog.DebugFormat("HasToHandleSocketException. " +
                    "Exception is not a SocketException: {0}. Aborting retry",
                    e.Message);
                return false;
            }

            // The cast cannot fail: the branch above has already returned for every exception that
            // is not a SocketException.
            SocketError socketError = ((SocketException)e).SocketErrorCode;

            mLog.DebugFormat("HasToHandleSocketException. SocketError: {0}. Exception: {1}",
                socketError, e.Message);

            // Aborted or reset connections are retried without consulting the recency table.
            if (socketError == SocketError.ConnectionAborted || 
                socketError == SocketError.ConnectionReset)
                return true;

            // dnsNameToIp is optional; when given, a changed address for the host counts as a
            // reason to retry.
            if (dnsNameToIp != null)
            {
                if (dnsNameToIp.IpChanged(server.Host))
                    return true;
            }

            // Any other socket error code is retried only if the host was used recently or a retry
            // is already in progress.
            return IsLastConnectionRecent(server.Host, methodUrl, mRecentConnections, bRetryInProgress);
        }

        /// <summary>
        /// Once a retry is under way the table is bypassed and the answer is always true, so only
        /// the first failure of a call is judged by recency; later failures keep retrying until the
        /// delay table runs out.
        /// </summary>
        static bool IsLastConnectionRecent(string server, string methodUrl, 
            RecentConnections recentConnections, bool bRetryInProgress)
        {
            if (bRetryInProgress)
                return true;

            bool bIsLastConnectionRecent = recentConnections.IsLastConnectionRecent(server);

            if (!bIsLastConnectionRecent)
                mLog.DebugFormat("{0}. Host not found but won't retry because the last successful connection is too old",
                    methodUrl);

            return bIsLastConnectionRecent;
        }

        /// <summary>
        /// Process-wide table shared by every call; AddRecentConnection writes it and the socket
        /// checks read it.
        /// </summary>
        static RecentConnections mRecentConnections = new RecentConnections();

        static ILog mLog = LogManager.GetLogger("InvokeMethodRetry");

        /// <summary>
        /// Only DontRetry changes HandleRetry's behaviour; Read and Write are distinguished solely
        /// by GetMethodRetryType.
        /// </summary>
        public enum RetryType { DontRetry, Read, Write }
    }
}
