/*
 * Records the state of one server method call: identity, client, protocol, caller, status,
 * per-phase timings and the first error, so CallLog can list running calls and log each one when
 * it ends. Values fixed at construction are readonly. The method name, build number, retry flag,
 * organization, repository and error can change after construction and are guarded by mSyncLock.
 * Single flags and strings are volatile, and the timing counters are added with Interlocked and
 * read with VolatileRead.
 */
using System;
using System.Net;
using System.Security.Authentication;
using System.Threading;

using Codice.CM.Common;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.Server
{
    public class PlasticMethodCall
    {
        public class Protocols
        {
            public const string DEVOPS = "devops";
            public const string GIT = "git";
            public const string GIT_HTTP = "githttp";
            public const string LOCAL = "local";
            public const string PLASTIC_PROTO = "plastic";
            public const string REPLICATOR_DAEMON = "replicator";
            public const string WEB = "web";
        }

        /// <summary>
        /// CurrentStatus reports these values by name, and a new call stays at Run unless its
        /// starter sets another status.
        /// </summary>
        public enum Status
        {
            None = 0,
            SslAuth = 1,
            Proto = 2,
            Read = 3,
            Run = 4,
            Trigger = 5,
            WaitBackup = 6,
            Send = 7,
        }

        public PlasticMethodCall(
            string protocol,
            PlasticMethods name,
            string clientAddress,
            IPAddress clientIp,
            short clientBuildNumber,
            bool bIsTubeCall,
            bool bIsMethodRetry,
            bool bIsLocalOnlyPort,
            bool bIsGitServerCall,
            bool bIsWebUICall,
            DateTime startUtc)
        {
            // Each call takes the next number from a process-wide counter shared by all instances,
            // so the first call gets 1 and the next gets 2, whatever thread creates them.
            mRequestId = Interlocked.Increment(ref RequestCount);
            mProtocol = protocol;
            mName = name;
            mClientAddress = clientAddress;
            mClientIp = clientIp;
            mClientBuildNumber = clientBuildNumber;
            mIsTubeCall = bIsTubeCall;
            mIsMethodRetry = bIsMethodRetry;
            mStartUtc = startUtc;
            mIsLocalOnlyPort = bIsLocalOnlyPort;
            mIsGitServerCall = bIsGitServerCall;
            mIsWebUICall = bIsWebUICall;
        }

        public PlasticMethods Name
        {
            // Name is read under the lock because Complete and UpdateMethod can change it after
            // construction.
            get { lock (mSyncLock) return mName; }
        }

        public long RequestId
        {
            get { return mRequestId; }
        }

        public string Protocol
        {
            get { return mProtocol; }
        }

        public string ClientAddress
        {
            get { return mClientAddress; }
        }

        public IPAddress ClientIp
        {
            get { return mClientIp; }
        }

        public short ClientBuildNumber
        {
            get { lock (mSyncLock) return mClientBuildNumber; }
        }

        public bool IsTubeCall
        {
            get { return mIsTubeCall; }
        }

        public bool IsWebUICall
        {
            get { return mIsWebUICall; }
        }

        public bool IsMethodRetry
        {
            get { lock (mSyncLock) return mIsMethodRetry; }
        }

        public bool IsSslCall
        {
            get { return mIsSslCall; }
        }

        public SslProtocols SslProtocol
        {
            get { return mSslProtocol; }
        }

        public bool IsAuthenticatedCall
        {
            get { return mbIsAuthenticated; }
        }

        public RepId RepId
        {
            get { lock (mSyncLock) return mRepId; }
        }

        public string Organization
        {
            get { lock (mSyncLock) return mOrganization; }
        }

        public uint OrganizationId
        {
            get { lock (mSyncLock) return mOrganizationId; }
        }

        public string UserName
        {
            get { return mUser; }
        }

        /// <summary>
        /// Returns the enum name, for example "Send" for Status.Send, rather than its number.
        /// </summary>
        public string CurrentStatus
        {
            get { return mStatus.ToString(); }
        }

        public int DeserializationTime
        {
            get { return Thread.VolatileRead(ref mDeserializationTime); }
        }

        public int MethodProcessTime
        {
            get { return Thread.VolatileRead(ref mMethodProcessTime); }
        }

        public int SerializationTime
        {
            get { return Thread.VolatileRead(ref mSerializationTime); }
        }

        public int CompressTime
        {
            get { return Thread.VolatileRead(ref mCompressTime); }
        }

        public Exception Error
        {
            get { lock (mSyncLock) return mError; }
        }

        public DateTime StartUtcTime
        {
            get { return mStartUtc; }
        }

        internal bool IsLocalOnlyPort
        {
            get { return mIsLocalOnlyPort; }
        }

        internal bool IsGitServerCall
        {
            get { return mIsGitServerCall; }
        }

        internal string DescriptionForInternalMethod
        {
            get { return mDescriptionForInternalMethod; }
        }

        internal bool IsInternalCall
        {
            get { return mIsInternalCall; }
        }

        /// <summary>
        /// Elapsed time from start to the given UTC end, so a call measured 2.5 s after it started
        /// gives 2.5 seconds, and an end before the start gives a negative span.
        /// </summary>
        public TimeSpan GetTime(DateTime endDateUtc)
        {
            return endDateUtc - mStartUtc;
        }

        public void SetAsAuthenticated()
        {
            mbIsAuthenticated = true;
        }

        public void SetCurrentUserFromSeid(SEID seid)
        {
            // Only the SEID's Data is kept, and a null SEID clears the user.
            mUser = seid == null ? null : seid.Data;
        }

        public void SetCurrentUser(string user)
        {
            mUser = user;
        }

        /// <summary>
        /// Organization name and id are written together under one lock.
        /// </summary>
        public void SetOrganization(string organization, uint orgId)
        {
            lock (mSyncLock)
            {
                mOrganization = organization;
                mOrganizationId = orgId;
            }
        }

        internal void SetAsInternalCall()
        {
            mIsInternalCall = true;
        }

        /// <summary>
        /// Fills in the method name, build number and retry flag that StartMethodNoNameYet in
        /// CallLog starts as InternalUnknownYet, -1 and false.
        /// </summary>
        internal void Complete(
            PlasticMethods methodName, short clientBuildNumber, bool bIsMethodRetry)
        {
            lock (mSyncLock)
            {
                mName = methodName;
                mClientBuildNumber = clientBuildNumber;
                mIsMethodRetry = bIsMethodRetry;
            }
        }

        internal void SetDescriptionForInternalMethod(string desc)
        {
            mDescriptionForInternalMethod = desc;
        }

        internal void SetRepId(RepId repId)
        {
            lock (mSyncLock)
            {
                mRepId = repId;
            }
        }

        /// <summary>
        /// The timing adders accumulate rather than overwrite, so two AddDeserializationTime(5)
        /// calls give a DeserializationTime of 10, and Interlocked keeps concurrent additions from
        /// being lost.
        /// </summary>
        internal void AddDeserializationTime(int msec)
        {
            Interlocked.Add(ref mDeserializationTime, msec);
        }

        internal void AddSerializationTime(int msec)
        {
            Interlocked.Add(ref mSerializationTime, msec);
        }

        internal void AddMethodProcessTime(int msec)
        {
            Interlocked.Add(ref mMethodProcessTime, msec);
        }

        internal void AddCompressTime(int msec)
        {
            Interlocked.Add(ref mCompressTime, msec);
        }

        /// <summary>
        /// Only the first error is kept, and later calls return without replacing it, so Error
        /// reports the earliest failure.
        /// </summary>
        internal void SetError(Exception ex)
        {
            lock (mSyncLock)
            {
                if (mError != null)
                    return;

                mError = ex;
            }
        }

        internal void SetStatus(Status status)
        {
            mStatus = status;
        }

        internal Status GetStatus()
        {
            return mStatus;
        }

        /// <summary>
        /// Marks the call as SSL and stores the protocol, which CallLog logs in the sec column
        /// instead of "none".
        /// </summary>
        internal void SetSsl(SslProtocols protocol)
        {
            mIsSslCall = true;
            mSslProtocol = protocol;
        }

        /// <summary>
        /// Changes only the method name, unlike Complete, which also sets the build number and
        /// retry flag.
        /// </summary>
        internal void UpdateMethod(PlasticMethods newMethod)
        {
            lock (mSyncLock)
            {
                mName = newMethod;
            }
        }

        readonly long mRequestId;
        readonly string mProtocol;
        readonly bool mIsTubeCall;
        readonly bool mIsWebUICall;
        readonly bool mIsLocalOnlyPort;
        readonly bool mIsGitServerCall;
        readonly string mClientAddress;
        readonly IPAddress mClientIp;
        readonly DateTime mStartUtc;

        PlasticMethods mName;
        bool mIsMethodRetry;
        short mClientBuildNumber;
        string mOrganization;
        uint mOrganizationId;
        Exception mError;

        volatile string mUser;
        volatile string mDescriptionForInternalMethod;

        readonly object mSyncLock = new object();

        /// <summary>
        /// Starts as RepId.Invalid, which CallLog logs as an empty repid until SetRepId runs.
        /// </summary>
        RepId mRepId = RepId.Invalid;

        volatile bool mIsSslCall = false;
        volatile SslProtocols mSslProtocol = SslProtocols.None;
        volatile Status mStatus = Status.Run;
        volatile bool mbIsAuthenticated = false;
        volatile bool mIsInternalCall = false;

        int mDeserializationTime = 0;
        int mMethodProcessTime = 0;
        int mSerializationTime = 0;
        int mCompressTime = 0;

        /// <summary>
        /// Process-wide counter behind RequestId, incremented atomically in the constructor.
        /// </summary>
        static long RequestCount = 0;
    }
}
