/*
 * Converts between user or group names and SEIDs for the client, through a process-wide instance
 * built from client configuration or supplied by Configure. The current user's SEID is fetched
 * once and kept under its own lock. Name and SEID results are kept in one Cache per server,
 * created on demand by GetCache. Resolver handles the built-in everybody and owner identities
 * before asking an IUserInfoRetriever: the configured one for the default server, or a freshly
 * created one for any other server. Reset clears the old instance's caches and drops it, so the
 * next Get rebuilds from configuration.
 */
using Codice.LogWrapper;
using Codice.CM.Common;
using Codice.CM.SEIDInfo;
using Codice.Utils;

namespace Codice.Client.Common
{
    public class UserInfo
    {
        /// <summary>
        /// Abstracts how SEIDs and names are looked up, so Configure can plug in any source.
        /// </summary>
        public interface IUserInfoRetriever
        {
            SEID GetCurrentUser();
            SEID GetSEIDFromName(string name, bool bGroup);
            string GetNameFromSEID(SEID seid);
            bool IsUserAdministrator(SEID seid);
            SEIDWorkingMode GetWorkingMode();
        }

        public static void Configure(SEIDWorkingMode workingMode)
        {
            // Builds the retriever from the configured default server, security config and
            // connection, but with the caller's working mode instead of the configured one.
            Configure(UserInfoRetriever.CreateFromConfig(
                          ClientConfig.Get().GetDefaultServer(),
                          workingMode,
                          ClientConfig.Get().GetSecurityConfig(),
                          CmConnection.Get()));
        }

        public static void Configure(UserInfo.IUserInfoRetriever retriever)
        {
            // Reset runs first so the previous instance's caches are cleared before the new
            // instance replaces it.
            Reset();
            mInstance = new UserInfo(retriever);
        }

        public static string GetSecurityConfigStr(SEIDWorkingMode mode, string user, string password)
        {
            // The mode picks the shape of the string. User/password mode gives "user:" followed by
            // the ciphered password, LDAP gives the string form of LdapParameters, SSO and OIDC
            // keep only the user name, and any other mode gives "".
            if (mode == SEIDWorkingMode.UPWorkingMode)
                return string.Format("{0}:{1}", user, CryptoServices.GetCipherPassword(password));

            if (mode == SEIDWorkingMode.LDAPWorkingMode)
            {
                LdapParameters parameters = LdapParameters.CreateLdapParametersWithClearPassword(user, password);
                return parameters.ToString();
            }

            if (mode == SEIDWorkingMode.SSOWorkingMode || mode == SEIDWorkingMode.OIDCWorkingMode)
                return user;

            return string.Empty;
        }

        public static SEID GetSeidFromConfiguration(
            string server,
            SEIDWorkingMode workingmode,
            string securityConfig,
            CmConnection cmConnection)
        {
            // Uses a separate retriever, so nothing is cached and the shared instance is not
            // touched.
            IUserInfoRetriever retriever = UserInfoRetriever.CreateFromConfig(
                server, workingmode, securityConfig, cmConnection);

            return retriever.GetCurrentUser();
        }

        public static UserInfo Get()
        {
            // Built lazily from the current ClientConfig values on the first call after startup or
            // after Reset.
            if (mInstance == null)
            {
                mInstance = new UserInfo(
                    UserInfoRetriever.CreateFromConfig(
                        ClientConfig.Get().GetDefaultServer(),
                        ClientConfig.Get().GetSEIDWorkingMode(),
                        ClientConfig.Get().GetSecurityConfig(),
                        CmConnection.Get()));
            }

            return mInstance;
        }

        /// <summary>
        /// Returns a separate instance, not stored in mInstance, built from the given config and
        /// connection.
        /// </summary>
        public static UserInfo CreateForTesting(
            ClientConfig clientConfig, CmConnection conn)
        {
            return new UserInfo(
                UserInfoRetriever.CreateFromConfig(
                        clientConfig.GetDefaultServer(),
                        clientConfig.GetSEIDWorkingMode(),
                        clientConfig.GetSecurityConfig(),
                        conn));
        }

        public static void Reset()
        {
            if (mInstance != null)
            {
                // Clearing also re-enables user resolution in every per-server cache of the old
                // instance.
                mInstance.ClearAllCaches();
            }
            mInstance = null;
        }

        public string GetCurrentUserName()
        {
            SEID seid = GetCurrentSEID();
            return GetNameFromSeidOnDefaultServer(seid);
        }

        public bool IsCurrentUserAdministrator()
        {
            return mRetriever.IsUserAdministrator(GetCurrentSEID());
        }

        public bool IsUserAdministrator(SEID seid)
        {
            return mRetriever.IsUserAdministrator(seid);
        }

        public SEID GetCurrentSEID()
        {
            // Only the first caller pays for the retriever call; the elapsed time is logged as the
            // difference of two Environment.TickCount readings, in milliseconds.
            lock (mCurrentuserLock)
            {
                if (mCurrentUser == null)
                {
                    int StartTime = System.Environment.TickCount;
                    mCurrentUser = mRetriever.GetCurrentUser();
                    mLog.DebugFormat("Time retrieving CurrentUser {0} ms", System.Environment.TickCount - StartTime);
                }
                return mCurrentUser;
            }
        }

        public SEID GetSeidFromNameOnDefaultServer(string name, bool bIsGroup)
        {
            return GetSeidFromNameOnServer(
                ClientConfig.Get().GetDefaultServer(), name, bIsGroup);
        }

        public SEID GetSeidFromNameOnServer(string server, string name, bool bIsGroup)
        {
            // An empty name resolves to null without touching the cache or the retriever.
            if (string.IsNullOrEmpty(name))
                return null;

            if (string.IsNullOrEmpty(server))
                server = ClientConfig.Get().GetDefaultServer();

            Cache cache = GetCache(server);

            SEID seid;
            if (cache.TryGetSeidFromName(name, bIsGroup, out seid))
                return seid;

            // A cache miss goes to the server's retriever. A null result is not cached, so an
            // unknown name is asked for again on every call.
            seid = Resolver.GetSeidFromName(
                name, bIsGroup, GetUserInfoRetrieverFromServer(server));

            if (seid == null)
                return null;

            // SetSeid stores both directions, so a later name lookup for this SEID is also
            // answered from the cache.
            cache.SetSeid(name, seid);

            return seid;
        }

        public bool TryGetCachedSeidFromNameOnServer(
            string server, string name, bool bIsGroup, out SEID seid)
        {
            // Returns true for an empty name because the answer (null) is known without contacting
            // a server; otherwise it returns true only on a cache hit.
            seid = null;
            if (string.IsNullOrEmpty(name))
                return true;

            if (string.IsNullOrEmpty(server))
                server = ClientConfig.Get().GetDefaultServer();

            Cache cache = GetCache(server);
            return cache.TryGetSeidFromName(name, bIsGroup, out seid);
        }

        public string GetNameFromSeidOnDefaultServer(SEID seid)
        {
            return GetNameFromSeidOnServer(
                ClientConfig.Get().GetDefaultServer(), seid);
        }

        public string GetNameFromSeidOnServer(string server, SEID seid)
        {
            if (seid == null)
                return string.Empty;

            if (string.IsNullOrEmpty(server))
                server = ClientConfig.Get().GetDefaultServer();

            Cache cache = GetCache(server);

            string name;
            if (cache.TryGetNameFromSeid(seid, out name))
                return name;

            // Once resolution has been disabled for this server, the raw SEID data is returned as
            // the name with no server call.
            if (!cache.IsUserResolutionEnabled())
                return seid.Data;

            try
            {
                IUserInfoRetriever retriever = GetUserInfoRetrieverFromServer(server);
                name = Resolver.GetNameFromSeid(seid, retriever);
            }
            catch
            {
                // prevent freezes when server is slow or unaccessible
                cache.DisableUserResolution();
                // The exception still reaches the caller; only later calls see the disabled flag,
                // until Reset clears the caches.
                throw;
            }

            cache.SetSeid(name, seid);
            return name;
        }

        public bool TryGetCachedNameFromSeidOnServer(
            string server, SEID seid, out string name)
        {
            if (seid == null)
            {
                name = string.Empty;
                return true;
            }

            if (string.IsNullOrEmpty(server))
                server = ClientConfig.Get().GetDefaultServer();

            Cache cache = GetCache(server);

            if (cache.TryGetNameFromSeid(seid, out name))
                return true;

            // Falls back to the SEID data. This counts as final (true) only when resolution is
            // disabled, since GetNameFromSeidOnServer would then return the same value.
            name = seid.Data;
            return !cache.IsUserResolutionEnabled();
        }

        internal Credentials GetCurrentCredentials()
        {
            return new Credentials(GetCurrentSEID(), mRetriever.GetWorkingMode());
        }

        internal Credentials RecalculateCredentialsIfModeIsLdap()
        {
            lock (mCurrentuserLock)
            {
                // In LDAP mode the cached current user is forgotten, so GetCurrentCredentials
                // fetches it again. The nested lock in GetCurrentSEID is taken by the same thread,
                // which Monitor allows. In other modes the cached user is reused.
                if (mRetriever.GetWorkingMode() == SEIDWorkingMode.LDAPWorkingMode)
                {
                    mCurrentUser = null;
                }
                return GetCurrentCredentials();
            }
        }

        IUserInfoRetriever GetUserInfoRetrieverFromServer(string server)
        {
            // The default server reuses mRetriever, and any other server gets a new retriever from
            // CreateFromServer on each call. The comparison is string.Equals, which is ordinal and
            // case-sensitive.
            return server.Equals(
                ClientConfig.Get().GetDefaultServer()) ?
                    mRetriever :
                    UserInfoRetriever.CreateFromServer(server);
        }

        UserInfo(IUserInfoRetriever retriever)
        {
            mRetriever = retriever;
        }

        Cache GetCache(string server)
        {
            // The lock serializes lookup and creation, so each server name gets a single Cache.
            lock (this)
            {
                Cache result;
                if (mCaches.TryGetValue(server, out result))
                    return result;

                result = new Cache();
                mCaches.Add(server, result);

                return result;
            }
        }

        void ClearAllCaches()
        {
            foreach (Cache cache in mCaches.Values)
                cache.Clear();
        }

        /// <summary>
        /// Holds one server's lookups: names to SEIDs split into user and group maps, SEIDs to
        /// names, and a flag that stops server lookups after a failure. Every member takes
        /// mSyncLock.
        /// </summary>
        class Cache
        {
            internal bool IsUserResolutionEnabled()
            {
                lock (mSyncLock)
                {
                    return mIsUserResolutionEnabled;
                }
            }

            internal bool TryGetSeidFromName(
                string name, bool bIsGroup, out SEID seid)
            {
                lock (mSyncLock)
                {
                    // The caller's group flag picks the map, so one name can map to different
                    // SEIDs as a user and as a group.
                    if (bIsGroup)
                        return mSEIDCacheGroup.TryGetValue(name, out seid);

                    return mSEIDCacheUser.TryGetValue(name, out seid);
                }
            }

            internal bool TryGetNameFromSeid(
                SEID seid, out string name)
            {
                lock (mSyncLock)
                {
                    return mNamesCache.TryGetValue(seid, out name);
                }
            }

            internal void SetSeid(string name, SEID seid)
            {
                if (seid == null)
                    return;

                lock (mSyncLock)
                {
                    mNamesCache[seid] = name;

                    // The SEID's own IsGroup decides the map here, not the flag the caller looked
                    // up with.
                    if (seid.IsGroup)
                        mSEIDCacheGroup[name] = seid;
                    else
                        mSEIDCacheUser[name] = seid;
                }
            }

            internal void DisableUserResolution()
            {
                lock (mSyncLock)
                {
                    mIsUserResolutionEnabled = false;
                }
            }

            internal void Clear()
            {
                lock (mSyncLock)
                {
                    mSEIDCacheUser.Clear();
                    mSEIDCacheGroup.Clear();
                    mNamesCache.Clear();
                    // Clear is the only place that turns resolution back on.
                    mIsUserResolutionEnabled = true;
                }
            }

            System.Collections.Generic.Dictionary<string, SEID>
                mSEIDCacheGroup = new System.Collections.Generic.Dictionary<string, SEID>();
            System.Collections.Generic.Dictionary<string, SEID>
                mSEIDCacheUser = new System.Collections.Generic.Dictionary<string, SEID>();

            System.Collections.Generic.Dictionary<SEID, string>
                mNamesCache = new System.Collections.Generic.Dictionary<SEID, string>();

            bool mIsUserResolutionEnabled = true;

            object mSyncLock = new object();
        }

        static class Resolver
        {
            internal static string GetNameFromSeid(SEID seid, IUserInfoRetriever retriever)
            {
                if (seid == null)
                    return string.Empty;

                // Everybody and owner are fixed identities answered locally. Any other SEID goes
                // to the retriever, and an empty answer falls back to the SEID's Data.
                if (seid.Equals(SEIDConsts.EVERYBODY_SEID))
                    return SEIDConsts.EVERYBODY_SEID_SHORT_NAME;

                if (seid.Equals(SEIDConsts.OWNER_SEID))
                    return SEIDConsts.OWNER_SEID_NAME;

                string name = retriever.GetNameFromSEID(seid);
                if (string.IsNullOrEmpty(name))
                    name = seid.Data;

                return name;
            }

            internal static SEID GetSeidFromName(string name, bool bIsGroup, IUserInfoRetriever retriever)
            {
                if (string.IsNullOrEmpty(name))
                    return null;

                // Mirror of GetNameFromSeid: the fixed names map to the fixed SEIDs before the
                // retriever is asked.
                if (name.Equals(SEIDConsts.EVERYBODY_SEID_SHORT_NAME))
                    return SEIDConsts.EVERYBODY_SEID;

                if (name.Equals(SEIDConsts.OWNER_SEID_NAME))
                    return SEIDConsts.OWNER_SEID;

                return retriever.GetSEIDFromName(name, bIsGroup);
            }
        }

        IUserInfoRetriever mRetriever;

        System.Collections.Generic.Dictionary<string, Cache>
            mCaches = new System.Collections.Generic.Dictionary<string, Cache>();

        object mCurrentuserLock = new object();

        /// <summary>
        /// Null means not fetched yet; guarded by mCurrentuserLock.
        /// </summary>
        SEID mCurrentUser = null;

        static UserInfo mInstance = null;

        static readonly ILog mLog = LogManager.GetLogger("UserInfo");
    }
}
