/*
 * Tracks server method calls from start to end and writes one log line for each finished call.
 * Each Start method creates a PlasticMethodCall through the RunningMethodCalls of one lazily
 * created instance, choosing the protocol, a placeholder method name and flags to suit its kind of
 * caller. EndMethod ends the call in RunningMethodCalls and reports it to an optional telemetry
 * callback. It then logs timings and sizes to the ChannelCall logger, adds the call to the static
 * MonitorStats and, for organization calls, reports transferred bytes to an optional logger.
 * Thread registration and running-call queries go straight to RunningMethodCalls, and monitor
 * queries read MonitorStats.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Authentication;

using Codice.LogWrapper;
using Codice;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.Utils;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.Server
{
    public class CallLog
    {
        /// <summary>
        /// Telemetry callback that receives the same call object and raw counters that EndMethod
        /// logs, and it is invoked before the log line is written.
        /// </summary>
        public delegate void EndMethodCall(
            PlasticMethodCall methodCall,
            long conn,
            long recvBytes, long recvTime,
            long sentBytes, long sendTime,
            long processMessageTime,
            long queuedTime);

        /// <summary>
        /// Receives byte counts for finished calls that carry an organization and are not internal,
        /// and the user is passed empty for calls not marked authenticated.
        /// </summary>
        public interface ITransferredBytesLogger
        {
            void Log(
                string organization,
                IPAddress clientIp,
                string user,
                RepId repId,
                ulong receivedBytes,
                ulong sentBytes);
        }

        /// <summary>
        /// Creates the single instance on first use, and every static member goes through it except
        /// MonitorStats, which is a static field of its own.
        /// </summary>
        static CallLog Get()
        {
            if (mInstance == null)
                mInstance = new CallLog();

            return mInstance;
        }

        public static PlasticMethodCall StartMethodNoNameYet(
            string protocol,
            string clientAddress,
            IPAddress clientIp,
            bool bIsTubeCall,
            bool bLocalOnlyServer,
            bool bIsGitServerCall,
            bool bIsWebUICall,
            PlasticMethodCall.Status status)
        {
            // The real method is not known yet, so the call starts as InternalUnknownYet with
            // build number -1 and no retry flag, and GetNameFromMethodCall shows it as Unknown
            // until the name is set on the call object.
            PlasticMethodCall methodCall = Get().mRunningMethods.Start(
                protocol,
                PlasticMethods.InternalUnknownYet,
                clientAddress,
                clientIp,
                -1,
                bIsTubeCall,
                false,
                bLocalOnlyServer,
                bIsGitServerCall,
                bIsWebUICall);

            // Unlike the other starters, this one lets the caller choose the initial status, while
            // the rest keep the Run default of PlasticMethodCall.
            methodCall.SetStatus(status);

            return methodCall;
        }

        public static PlasticMethodCall StartReplicationMethod(
            string description,
            string clientAddress,
            short clientBuildNumber,
            bool bIsTubeCall,
            bool bIsMethodRetry,
            bool bLocalOnlyServer)
        {
            IPAddress clientIp;
            // A clientAddress that does not parse as an IP leaves clientIp null, and the call is
            // still started with it.
            IPAddress.TryParse(clientAddress, out clientIp);

            // Do not start call as status "Status.Proto" (so it's not considered hanged)            
            PlasticMethodCall methodCall = Get().mRunningMethods.Start(
                PlasticMethodCall.Protocols.REPLICATOR_DAEMON,
                PlasticMethods.Internal,
                clientAddress,
                clientIp,
                clientBuildNumber,
                bIsTubeCall,
                bIsMethodRetry,
                bLocalOnlyServer,
                false,
                false);

            // Internal calls have no protocol method name, so this description becomes the name
            // shown in the log and by GetNameFromMethodCall.
            methodCall.SetDescriptionForInternalMethod(description);
            return methodCall;
        }

        public static PlasticMethodCall StartWebUiReadOnlyMethod(
            string methodName, string clientAddress, IPAddress clientIp)
        {
            // Web UI calls are marked InternalReadOnly, and the final true sits in the slot that
            // StartMethodNoNameYet fills with bIsWebUICall, so the logged name becomes "webui-"
            // followed by methodName.
            PlasticMethodCall methodCall = Get().mRunningMethods.Start(
                PlasticMethodCall.Protocols.WEB,
                PlasticMethods.InternalReadOnly,
                clientAddress,
                clientIp,
                0,
                false,
                false,
                false, false,
                true);

            methodCall.SetDescriptionForInternalMethod("webui-" + methodName);

            return methodCall;
        }

        public static PlasticMethodCall StartDevOpsReadonlyMethod()
        {
            PlasticMethodCall methodCall = Get().mRunningMethods.Start(
                PlasticMethodCall.Protocols.DEVOPS,
                PlasticMethods.InternalReadOnly,
                "127.0.0.1",
                IPAddress.Loopback,
                0,
                false,
                false,
                false, false,
                true);

            methodCall.SetDescriptionForInternalMethod("DevOps-Readonly");

            return methodCall;
        }

        public static PlasticMethodCall StartDevOpsMethod()
        {
            PlasticMethodCall methodCall = Get().mRunningMethods.Start(
                PlasticMethodCall.Protocols.DEVOPS,
                PlasticMethods.Internal,
                "127.0.0.1",
                IPAddress.Loopback,
                0,
                false,
                false,
                false, false,
                true);

            methodCall.SetDescriptionForInternalMethod("DevOps");

            return methodCall;
        }

        public static PlasticMethodCall StartInternalMethod(string methodName)
        {
            PlasticMethodCall methodCall = Get().mRunningMethods.Start(
                PlasticMethodCall.Protocols.LOCAL,
                PlasticMethods.Internal,
                "127.0.0.1",
                IPAddress.Loopback,
                0,
                false,
                false,
                false, false,
                true);

            methodCall.SetDescriptionForInternalMethod("internal-" + methodName);
            // Marking the call internal makes EndMethod skip the transferred-bytes logger for it,
            // even when an organization is set.
            methodCall.SetAsInternalCall();

            return methodCall;
        }

        public static PlasticMethodCall StartGitServerMethod(
            string clientAddress, bool bIsHttp)
        {
            // The protocol is GIT_HTTP or GIT depending on bIsHttp, and the client IP is loopback
            // whatever clientAddress says, with the true flag in the git-server slot.
            PlasticMethodCall methodCall = Get().mRunningMethods.Start(
                bIsHttp ? PlasticMethodCall.Protocols.GIT_HTTP : PlasticMethodCall.Protocols.GIT,
                PlasticMethods.Internal,
                clientAddress,
                IPAddress.Loopback,
                0,
                false,
                false,
                false, true,
                false);

            methodCall.SetDescriptionForInternalMethod("GitServer");

            return methodCall;
        }

        public static void EndMethod(PlasticMethodCall methodCall,
            long conn,
            long recvBytes, long recvTime,
            long sentBytes, long sendTime,
            long processMessageTime,
            long queuedTime)
        {
            // A null call, or one that RunningMethodCalls.End does not accept, is neither logged
            // nor counted, so nothing below runs for it.
            if (methodCall == null || !Get().mRunningMethods.End(methodCall))
                return;

            string methodName = GetNameFromMethodCall(methodCall);

            // Retried calls are logged with a prefix, for example "retry-CreateTrigger".
            if (methodCall.IsMethodRetry)
                methodName = "retry-" + methodName;

            string user = methodCall.UserName;
            // With an organization the logged user becomes organization:user, so "org1" and
            // "user1" give "org1:user1"; without one the bare user name is logged, which may be
            // null.
            if (!string.IsNullOrEmpty(methodCall.Organization))
            {
                user = methodCall.Organization + ":" + user;
            }

            if (Get().mEndMethodCallTelemetry != null)
            {
                Get().mEndMethodCallTelemetry(methodCall, conn,
                    recvBytes, recvTime,
                    sentBytes, sendTime,
                    processMessageTime,
                    queuedTime);
            }

            // The fixed-width format keeps columns aligned across lines. The address column shows
            // "tube" for tube calls, sec shows the SSL protocol or "none", and repid is left empty
            // for RepId.Invalid.
            Get().mCallLog.InfoFormat("conn: {0,5} protocol:{1, -12} sec:{2,-6} recb:{3,8}|rect:{4,4}|sentb:{5, 8}|sendt:{6, 4}|queuedt:{7,8}|prt:{8,8}|rq:{9,5}|dest:{10,4}|mt:{11,8}|sert:{12,4}|zip:{13,4}|{14,16}|repid:{15}|user:{16}|{17}",
                conn,
                methodCall.Protocol,
                methodCall.IsSslCall ?
                    methodCall.SslProtocol.ToString() :
                    "none",
                recvBytes,
                recvTime,
                sentBytes,
                sendTime,
                queuedTime,
                processMessageTime,
                methodCall.RequestId,
                methodCall.DeserializationTime,
                methodCall.MethodProcessTime,
                methodCall.SerializationTime,
                methodCall.CompressTime,
                methodCall.IsTubeCall ? "tube" : methodCall.ClientAddress,
                methodCall.RepId.Equals(RepId.Invalid) ? string.Empty : methodCall.RepId.ToString(),
                user,
                methodName);

            // Times are narrowed to int for the stats, and the second value is network time,
            // receive plus send, for example 12 ms + 30 ms = 42.
            mMonitorStats.Add(methodCall, (int)processMessageTime, (int)(recvTime + sendTime), DateTime.UtcNow);

            // The remaining steps only feed the transferred-bytes logger, which needs an
            // organization, a call that is not internal and a registered logger.
            if (string.IsNullOrEmpty(methodCall.Organization))
                return;

            if (methodCall.IsInternalCall)
                return;

            if (Get().mTransferredBytesLogger == null)
                return;

            Get().mTransferredBytesLogger.Log(
                methodCall.Organization,
                methodCall.ClientIp,
                methodCall.IsAuthenticatedCall ?
                    methodCall.UserName : string.Empty,
                methodCall.RepId,
                (ulong)recvBytes,
                (ulong)sentBytes);
        }

        public static void RegisterMethodCallOnCurrentThread(PlasticMethodCall methodCall)
        {
            Get().mRunningMethods.RegisterMethodCallOnCurrentThread(methodCall);
        }

        public static bool TryGetMethodCallRegisteredOnCurrentThread(out PlasticMethodCall methodCall)
        {
            return Get().mRunningMethods.
                TryGetMethodCallRegisteredOnCurrentThread(out methodCall);
        }
        /// <summary>
        /// Returns null, rather than failing, when no call is registered on this thread.
        /// </summary>
        public static PlasticMethodCall GetMethodCallRegisteredOnCurrentThread()
        {
            PlasticMethodCall methodCall;
            return TryGetMethodCallRegisteredOnCurrentThread(out methodCall) ?
                methodCall : null;
        }

        public static void UnregisterMethodCallFromCurrentThread()
        {
            Get().mRunningMethods.UnregisterMethodCallFromCurrentThread();
        }

        public static List<PlasticMethodCall> GetRunningMethodCalls()
        {
            return Get().mRunningMethods.GetRunningMethodCalls();
        }

        public static List<PlasticMethodCall> GetRunningMethodCallsForOrganization(uint orgId)
        {
            return Get().mRunningMethods.GetRunningMethodCallsForOrganization(orgId);
        }

        public static List<PlasticMethodCall> GetRunningMethodCallsForRepository(
            uint orgId, RepId repId)
        {
            return Get().mRunningMethods.GetRunningMethodCallsForRepository(orgId, repId);
        }

        /// <summary>
        /// Replaces any earlier logger, and passing null stops the byte reports because EndMethod
        /// checks for null.
        /// </summary>
        public static void RegisterTransferredBytesLogger(
            ITransferredBytesLogger logger)
        {
            Get().mTransferredBytesLogger = logger;
        }

        /// <summary>
        /// Unlike the minute and method-list queries, which take the caller's time, this one uses
        /// the current UTC time and also hands over the calls still running.
        /// </summary>
        public static MonitorStats.Data GetLastHourData()
        {
            return mMonitorStats.GetLastHourData(GetRunningMethodCalls(), DateTime.UtcNow);
        }

        public static MonitorStats.CurrentData GetLastMinuteData(DateTime utcNow)
        {
            return mMonitorStats.GetCurrentData(utcNow);
        }

        public static MonitorStats.MethodList GetLastMethodList(DateTime utcNow)
        {
            return mMonitorStats.GetMethodList(utcNow);
        }

        public static void RegisterMethodCallTelemetryClient(EndMethodCall endMethodCallTelemetry)
        {
            Get().mEndMethodCallTelemetry = endMethodCallTelemetry;
        }

        /// <summary>
        /// The static constructor creates MonitorStats before any static member runs, so EndMethod
        /// and the queries use it directly, independently of the lazily created instance.
        /// </summary>
        static CallLog()
        {
            mMonitorStats = new MonitorStats();
        }

        /// <summary>
        /// InternalUnknownYet is shown as "Unknown", and the two internal kinds show the
        /// description given when the call started. Every other value is looked up in the table
        /// built by the private constructor.
        /// </summary>
        public static string GetNameFromMethodCall(PlasticMethodCall methodCall)
        {
            switch (methodCall.Name)
            {
                case PlasticMethods.InternalUnknownYet:
                    return "Unknown";

                case PlasticMethods.Internal:
                case PlasticMethods.InternalReadOnly:
                    return methodCall.DescriptionForInternalMethod;

                default:
                    return Get().mMethodToString[methodCall.Name];
            }
        }

        public static string MethodNameToString(PlasticMethods method)
        {
            return Get().mMethodToString[method];
        }

        internal static void SetCallerInfo(
            PlasticMethodCall methodCall,
            ICmCallContextMessage cmCallContext)
        {
            // Without a call context the organization and user are cleared, and in both branches
            // the organization id is set to 0.
            if (cmCallContext == null)
            {
                methodCall.SetOrganization(null, 0);
                methodCall.SetCurrentUserFromSeid(null);
                return;
            }

            methodCall.SetOrganization(cmCallContext.Organization, 0);

            Credentials credentials = cmCallContext.UserCredentials;
            methodCall.SetCurrentUserFromSeid(credentials == null ? null : credentials.User);
        }

        /// <summary>
        /// Fills the name table with one entry per enum value, caching each ToString result for
        /// GetNameFromMethodCall and MethodNameToString.
        /// </summary>
        private CallLog()
        {
            foreach (PlasticMethods method in Enum.GetValues(typeof(PlasticMethods)))
                mMethodToString.Add(method, method.ToString());
        }

        /// <summary>
        /// Both hooks are volatile, so a value set by a Register method is read fresh by EndMethod
        /// on other threads.
        /// </summary>
        volatile ITransferredBytesLogger mTransferredBytesLogger;
        volatile EndMethodCall mEndMethodCallTelemetry;

        readonly ILog mCallLog = LogManager.GetLogger("ChannelCall");

        RunningMethodCalls mRunningMethods = new RunningMethodCalls();
        readonly Dictionary<PlasticMethods, string> mMethodToString = new Dictionary<PlasticMethods, string>();
        static CallLog mInstance = null;
        static MonitorStats mMonitorStats = null;
    }
}
