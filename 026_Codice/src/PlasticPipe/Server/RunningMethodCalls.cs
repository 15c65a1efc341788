/*
 * Tracks server method calls that are in progress, keyed both by request id and by the thread that
 * is handling them. Start records a call and End removes it. While a thread works on a call,
 * Register and Unregister link the call to that thread and set the RequestId logging context for
 * it. Readers receive list copies made under the shared lock, so they can iterate without holding
 * it, though the call objects in those lists are shared.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

using Codice.LogWrapper;

using Codice.CM.Common;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.Server
{
    internal class RunningMethodCalls
    {
        /// <summary>
        /// The start time is taken here as DateTime.UtcNow; a later call with the same RequestId
        /// replaces the earlier entry.
        /// </summary>
        internal PlasticMethodCall Start(
            string protocol,
            PlasticMethods methodName,
            string clientAddress,
            IPAddress clientIp,
            short clientBuildNumber,
            bool bIsTubeCall,
            bool bIsMethodRetry,
            bool bLocalOnlyServer,
            bool bIsGitServerCall,
            bool bIsWebUICall)
        {
            PlasticMethodCall result = new PlasticMethodCall(
                protocol,
                methodName,
                clientAddress,
                clientIp,
                clientBuildNumber,
                bIsTubeCall,
                bIsMethodRetry,
                bLocalOnlyServer,
                bIsGitServerCall,
                bIsWebUICall,
                DateTime.UtcNow);

            lock (mSyncLock)
            {
                mRunningMethodByRequestId[result.RequestId] = result;
            }

            return result;
        }

        /// <summary>
        /// Returns false when the call was not registered or was already ended.
        /// </summary>
        internal bool End(PlasticMethodCall methodCall)
        {
            lock (mSyncLock)
            {
                return mRunningMethodByRequestId.Remove(methodCall.RequestId);
            }
        }

        /// <summary>
        /// A null call is ignored. A thread holds at most one call; registering again replaces it.
        /// </summary>
        internal void RegisterMethodCallOnCurrentThread(PlasticMethodCall methodCall)
        {
            if (methodCall == null)
                return;

            int threadId = GetCurrentThreadId();

            // Tags later log lines from this thread with the request id; Unregister resets it to
            // an empty string.
            LogManager.SetThreadContextProperty("RequestId", methodCall.RequestId.ToString());

            lock (mSyncLock)
            {
                mRegisteredRunningMethodByThreadId[threadId] = methodCall;
            }
        }
        
        internal bool TryGetMethodCallRegisteredOnCurrentThread(out PlasticMethodCall methodCall)
        {
            int threadId = GetCurrentThreadId();

            lock (mSyncLock)
            {
                return mRegisteredRunningMethodByThreadId.TryGetValue(threadId, out methodCall);
            }
        }

        /// <summary>
        /// Should run on the same thread that registered, because the entry is found by the current
        /// thread id.
        /// </summary>
        internal void UnregisterMethodCallFromCurrentThread()
        {
            int threadId = GetCurrentThreadId();

            LogManager.SetThreadContextProperty("RequestId", string.Empty);

            lock (mSyncLock)
            {
                mRegisteredRunningMethodByThreadId.Remove(threadId);
            }
        }

        internal List<PlasticMethodCall> GetRunningMethodCalls()
        {
            lock (mSyncLock)
            {
                return new List<PlasticMethodCall>(mRunningMethodByRequestId.Values);
            }
        }

        /// <summary>
        /// Checks every running call, keeping those whose OrganizationId equals orgId.
        /// </summary>
        internal List<PlasticMethodCall> GetRunningMethodCallsForOrganization(
            uint orgId)
        {
            List<PlasticMethodCall> result = new List<PlasticMethodCall>();

            lock (mSyncLock)
            {
                foreach (PlasticMethodCall methodCall in mRunningMethodByRequestId.Values)
                {
                    if (methodCall.OrganizationId != orgId)
                        continue;

                    result.Add(methodCall);
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the calls that match both the organization and the repository; RepId is compared
        /// with Equals.
        /// </summary>
        internal List<PlasticMethodCall> GetRunningMethodCallsForRepository(
            uint orgId, RepId repId)
        {
            List<PlasticMethodCall> result = new List<PlasticMethodCall>();

            lock (mSyncLock)
            {
                foreach (PlasticMethodCall methodCall in mRunningMethodByRequestId.Values)
                {
                    if (methodCall.OrganizationId != orgId)
                        continue;

                    if (!methodCall.RepId.Equals(repId))
                        continue;

                    result.Add(methodCall);
                }
            }

            return result;
        }

        static int GetCurrentThreadId()
        {
            return Thread.CurrentThread.ManagedThreadId;
        }

        static readonly ILog mCallLog = LogManager.GetLogger("ChannelCall");
        readonly object mSyncLock = new object();
        readonly Dictionary<long, PlasticMethodCall> mRunningMethodByRequestId =
            new Dictionary<long, PlasticMethodCall>();
        readonly Dictionary<int, PlasticMethodCall> mRegisteredRunningMethodByThreadId =
            new Dictionary<int, PlasticMethodCall>();
    }
}
