/*
 * Keeps the process-wide connection that UI clients use to reach version control servers: a lazily
 * built singleton that can be replaced through the initialize and reset methods and that hands out
 * typed handlers. The remote handler getters, except the cache handler, go through
 * CreateProxyToRemoteObject. It first seeds the thread's call context with empty credentials of
 * the configured working mode. It then returns an externally registered handler for the interface
 * if there is one, and otherwise builds a protocol proxy. The class also implements
 * IGetCredentials and passes itself to the credential and proxy code, so that code can ask it for
 * credentials from profiles, aliases, the default config, token renewal or user/password logins.
 * Login helpers swap the current call context for an empty one around unauthenticated server
 * calls. The auth token cache, credentials cache and cloud region resolver are shared by all of
 * these paths.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

using Codice.CM.Interfaces;
using Codice.Client.Commands;

using Codice.Client.Common.Connection;
using static Codice.Client.Common.Connection.GetCredentials;
using Codice.Client.Common.Connection.ServerAlias;

using Codice.Client.Common.WebApi;
using Codice.CM.SEIDInfo;
using Codice.LogWrapper;
using Codice.Utils;
using Codice.Utils.Buffers;

using PlasticGui.WebApi;
using PlasticPipe;
using PlasticPipe.Client;
using PlasticPipe.PlasticProtocol.Client;
using PlasticPipe.PlasticProtocol.Client.Proxies;
using PlasticPipe.PlasticProtocol.Messages;

namespace Codice.Client.Common
{
    /// <summary>
    /// This is the main connection to the server, used from the UI clients.
    /// It acts as a factory for proxies to the remote server handlers.
    /// </summary>
    public partial class CmConnection : IItemHandlerProvider, IGetCredentials
    {
        /// <summary>
        /// Double-checked lazy creation. The first null test skips the lock once the instance
        /// exists, and the second test inside the lock keeps two threads that both saw null from
        /// each building an instance. The default instance reads its tokens and cloud regions files
        /// from the standard config location.
        /// </summary>
        public static CmConnection Get()
        {
            if (mInstance == null)
            {
                lock (mInitializationLock)
                {
                    if (mInstance == null)
                    {
                        mInstance = new CmConnection(
                            ClientConfig.Get(),
                            ConfigFileLocation.GetConfigFilePath("tokens.conf"),
                            ConfigFileLocation.GetConfigFilePath("cloudregions.conf"),
                            false);
                    }
               }
            }
            return mInstance;
        }

        /// <summary>
        /// Replaces the singleton even if one already exists, using the given file paths. Code
        /// still holding the previous instance keeps its own caches and resolver, because the new
        /// instance builds fresh ones.
        /// </summary>
        public static void InitializeWithConfigFiles(string tokensConfFilePath, string cloudRegionsConfFilePath)
        {
            lock (mInitializationLock)
            {
                mInstance = new CmConnection(
                    ClientConfig.Get(),
                    tokensConfFilePath,
                    cloudRegionsConfFilePath,
                    false);
            }
        }

        /// <summary>
        /// Builds the singleton in testing mode, where the constructor stores the config and
        /// returns at once. The collaborators it skipped are then filled in from the arguments. The
        /// cloud region resolver and DNS resolver are not assigned here, so they stay null.
        /// </summary>
        public static void InitializeForTesting(
            string tokensConfFilePath,
            string cloudRegionsConfFilePath,
            ClientConfig clientConfig,
            ICreateClientTransport createClientTransport,
            BuildPlasticServer buildPlasticServer,
            List<ServerAlias> serverAliasList)
        {
            lock (mInitializationLock)
            {
                mInstance = new CmConnection(
                    ClientConfig.Get(),
                    tokensConfFilePath,
                    cloudRegionsConfFilePath,
                    true);

                // The parser is assigned first because the profile manager below is created from
                // it.
                mInstance.mBuildPlasticServer = buildPlasticServer;
                mInstance.mServerAliases = ServerAliases.Create(serverAliasList);
                mInstance.mCreateClientTransport = createClientTransport;
                mInstance.mUserInfo = UserInfo.CreateForTesting(clientConfig, mInstance);
                mInstance.mProfileManager = ProfileManager.CreateForTesting(mInstance.mBuildPlasticServer);

                // The testing constructor creates no token cache or REST API, so they are supplied
                // here. Without them, IsAnyTokenConfigured and the web API token builders would
                // dereference null.
                mInstance.mAuthTokenCache = AuthTokenCache.CreateForTesting();
                mInstance.mRestApi = new PlasticWebRestApi();
            }
        }

        /// <summary>
        /// After this, the next Get builds a fresh instance from the default config file locations.
        /// </summary>
        public static void Reset()
        {
            lock (mInitializationLock)
            {
                mInstance = null;
            }
        }

        /// <summary>
        /// Returns a standalone instance and leaves the singleton alone. It is wired like
        /// InitializeForTesting, except that the profile manager is created with the test UserInfo
        /// and no REST API is assigned, so GetWebRestApiInstance returns null for it.
        /// </summary>
        public static CmConnection CreateForTesting(
            ClientConfig clientConfig,
            ICreateClientTransport createClientTransport,
            BuildPlasticServer buildPlasticServer,
            List<ServerAlias> serverAliasList)
        {
            CmConnection instance = new CmConnection(
                clientConfig,
                ConfigFileLocation.GetConfigFilePath("tokens.conf"),
                ConfigFileLocation.GetConfigFilePath("cloudregions.conf"),
                true);

            instance.mBuildPlasticServer = buildPlasticServer;
            instance.mServerAliases = ServerAliases.Create(serverAliasList);
            instance.mCreateClientTransport = createClientTransport;
            // UserInfo must exist before the profile manager, because CreateWithUserInfo takes it
            // as an argument.
            instance.mUserInfo = UserInfo.CreateForTesting(clientConfig, instance);
            instance.mProfileManager = ProfileManager.CreateWithUserInfo(
                instance.mBuildPlasticServer, instance.mUserInfo);

            instance.mAuthTokenCache = AuthTokenCache.CreateForTesting();

            return instance;
        }

        /// <summary>
        /// Once any external handler is registered, InitCallContext returns without touching the
        /// call context, for every interface. CreateProxyToRemoteObject then returns the registered
        /// object for that interface instead of building a remote proxy. Registering the same type
        /// twice throws, because Dictionary.Add rejects duplicate keys.
        /// </summary>
        public void RegisterExternalHandler(
            System.Type type,
            object handler)
        {
            mExternalHandlers.Add(type, handler);
        }

        /// <summary>
        /// The local getters below read from this registry directly; no proxy or call context setup
        /// is involved.
        /// </summary>
        public WorkspaceHandlers LocalHandlers
        {
            get { return mWorkspaceHandlers; }
        }

// Entry points

        public void InitCallContextWithDefaultUser()
        {
            // A context that already carries a user is left as it is, so this can be called
            // repeatedly without overwriting a logged-in user's credentials.
            if (CmCallContext.Current.IsInitializedWithUser())
                return;

            InitCallContext(null);
        }

        /// <summary>
        /// Replaces the thread's call context with a cleaned one that keeps only the credentials,
        /// full version, organization and import flag, and returns the old context for
        /// EndNonTransactionCall to restore. Callers must pair the two calls. When there was no
        /// context, null is returned and the context is still cleaned. Passing that null back to
        /// EndNonTransactionCall hands null to Set.
        /// </summary>
        public CmCallContext BeginNonTransactionCall()
        {
            CmCallContext contextBackup = CmCallContext.Current.Get();

            Credentials creds = null;
            short version = 0;
            bool isImportCtx = false;
            string organization = null;

            if (contextBackup != null)
            {
                creds = CmCallContext.Current.GetCredentials();
                version = CmCallContext.Current.GetFullVersion();
                isImportCtx = CmCallContext.Current.IsImportCtx();
                organization = CmCallContext.Current.GetOrganization();
            }

            // Cleaning runs before the null check, so it happens whether or not a previous context
            // existed.
            CmCallContext.Current.Clean();

            if (contextBackup == null)
                return null;

            CmCallContext.Current.SetCredentials(creds);
            CmCallContext.Current.SetFullVersion(version);
            CmCallContext.Current.SetOrganization(organization);

            // The import flag has a setter but no value argument, so it is reapplied only when it
            // was set.
            if (isImportCtx)
                CmCallContext.Current.SetImportCtx();

            return contextBackup;
        }

        public void EndNonTransactionCall(CmCallContext contextBackup)
        {
            CmCallContext.Current.Set(contextBackup);
        }

// Other methods

        public bool IsValidServer(string url)
        {
            // A URL is valid when it parses to anything other than the PlasticServer.Invalid
            // sentinel.
            PlasticServer plasticServer = mBuildPlasticServer.FromString(url);
            return plasticServer != PlasticServer.Invalid;
        }

        public bool IsCloud(string serverUrl)
        {
            // The URL is resolved through the server aliases first. A URL whose alias points at a
            // cloud server therefore counts as cloud even when the typed URL does not.
            PlasticServer server = GetServerToUse(serverUrl, mBuildPlasticServer, mServerAliases);

            return server.IsCloud;
        }

        /// <summary>
        /// Get the cloud region of a cloud organization
        /// </summary>
        /// <param name="serverUrl">Cloud organization url</param>
        /// <returns>True if the server is cloud and its region was resolved, false if the server is not cloud</returns>
        /// <exception cref="CmException">When the region cannot be found</exception>
        public bool TryGetCloudOrganizationRegion(
            string serverUrl,
            out CloudOrganizationRegion cloudRegion)
        {
            // As in IsCloud, aliases are applied before the cloud check. False is returned only
            // for non-cloud servers.
            PlasticServer server = GetServerToUse(serverUrl, mBuildPlasticServer, mServerAliases);

            if (!server.IsCloud)
            {
                cloudRegion = null;
                return false;
            }

            Credentials credsUsed;

            // The credentials used for the lookup are discarded; only the region is passed out.
            if (mResolveCloudServer.TryGetOrganizationRegion(server, out credsUsed, out cloudRegion))
                return true;

            throw new CmException("CANT_RESOLVE_REGION_FOR_CLOUD_ORGANIZATION", server.OriginalUrl, cloudRegion.Error.Message);
        }

        /// <summary>
        /// Both credential methods do nothing when the resolver was never built, which is the case
        /// for every instance made in testing mode.
        /// </summary>
        public void SetCredsToSolveCloudOrg(string user, string password)
        {
            if (mResolveCloudServer == null)
                return;

            mResolveCloudServer.SetCredsToSolveCloudOrg(user, password);
        }

        public void CleanCredsToSolveCloudOrg()
        {
            if (mResolveCloudServer == null)
                return;

            mResolveCloudServer.CleanCredsToSolveCloudOrg();
        }

        /// <summary>
        /// Returns the alias entry itself, not its target. GetServerToUse treats a null result as
        /// meaning there is no alias.
        /// </summary>
        public ServerAlias GetAlias(string serverUrl)
        {
            return mServerAliases.GetAlias(mBuildPlasticServer.FromString(serverUrl));
        }

        /// <summary>
        /// When you use cloud regions, the region of the cloud organization is not part of the credentials.
        /// This method resolves the cloud organization region if the server is cloud.
        /// </summary>
        /// <param name="serverUrl">The header server to start the login process.</param>
        /// <returns>Returns the same server url. Throws when the cloud organization region cannot be resolved.</returns>
        public string GetDedicatedServer(string serverUrl)
        {
            // The resolved region is not returned. The call only verifies that a region can be
            // resolved, throwing otherwise, and it returns the caller's URL rather than the alias
            // target.
            PlasticServer server = GetServerToUse(serverUrl, mBuildPlasticServer, mServerAliases);

            if (!server.IsCloud)
                return serverUrl;

            Credentials creds;
            CloudOrganizationRegion cloudRegion;
            if (!mResolveCloudServer.TryGetOrganizationRegion(server, out creds, out cloudRegion))
            {
                throw new CmException("CANT_RESOLVE_REGION_FOR_CLOUD_ORGANIZATION", server.OriginalUrl, cloudRegion.Error.Message);
            }

            return serverUrl;
        }

        /// <summary>
        /// Checks if a token for any cloud server is configured.
        /// </summary>
        /// <returns>true if there's any token for any cloud server in the cache, false otherwise</returns>
        public bool IsAnyTokenConfigured()
        {
            // Counts only what the cache reports for cloud servers; tokens kept for other servers
            // do not make this true.
            return mAuthTokenCache.GetTokensForCloudServers().Count > 0;
        }


        /// <summary>
        /// Each getter from here down to the cloud workspace handler maps its interface to a remote
        /// object name through GetRemoteObjectNameFromType. It returns either the external handler
        /// registered for that interface or a protocol proxy bound to the given server.
        /// </summary>
        public IItemHandler GetItemHandler(string server)
        {
            return (IItemHandler)CreateProxyToRemoteObject(typeof(IItemHandler), server);
        }

        public IInfoHandler GetInfoHandler(string server)
        {
            return (IInfoHandler)CreateProxyToRemoteObject(typeof(IInfoHandler), server);
        }

        public ITriggerHandler GetTriggerHandler(string server)
        {
            return (ITriggerHandler)CreateProxyToRemoteObject(typeof(ITriggerHandler), server);
        }

        public IBranchHandler GetBranchHandler(string server)
        {
            return (IBranchHandler)CreateProxyToRemoteObject(typeof(IBranchHandler), server);
        }

        public IMarkerHandler GetMarkerHandler(string server)
        {
            return (IMarkerHandler)CreateProxyToRemoteObject(typeof(IMarkerHandler), server);
        }

        public IAttributeHandler GetAttributeHandler(string server)
        {
            return (IAttributeHandler)CreateProxyToRemoteObject(typeof(IAttributeHandler), server);
        }

        public IReplicationHandler GetReplicationHandler(string server)
        {
            return (IReplicationHandler)CreateProxyToRemoteObject(typeof(IReplicationHandler), server);
        }

        public IRepositoryHandler GetRepositoryHandler(string server)
        {
            return (IRepositoryHandler)CreateProxyToRemoteObject(typeof(IRepositoryHandler), server);
        }

        public ISecurityHandler GetSecurityHandler(string server)
        {
            return (ISecurityHandler)CreateProxyToRemoteObject(typeof(ISecurityHandler), server);
        }

        public ILinkHandler GetLinkHandler(string server)
        {
            return (ILinkHandler)CreateProxyToRemoteObject(typeof(ILinkHandler), server);
        }

        public IReviewHandler GetReviewHandler(string server)
        {
            return (IReviewHandler)CreateProxyToRemoteObject(typeof(IReviewHandler), server);
        }

        public ILockHandler GetLockHandler(string server)
        {
            return (ILockHandler)CreateProxyToRemoteObject(typeof(ILockHandler), server);
        }

        public ICloudWorkspaceHandler GetCloudWorkspaceHandler(string server)
        {
            return (ICloudWorkspaceHandler)CreateProxyToRemoteObject(typeof(ICloudWorkspaceHandler), server);
        }

        /// <summary>
        /// Unlike the other remote getters, this proxy authenticates against authServer rather than
        /// the target server. External handlers are not consulted, and the remote object name is
        /// given directly instead of being mapped from the type.
        /// </summary>
        public ICacheHandler GetCacheHandler(
            string servername,
            string authServer)
        {
            InitCallContext(authServer);

            return (ICacheHandler)GetAuthenticableServerProxy(
                servername, "CacheHandler", authServer);
        }

        /// <summary>
        /// The local getters return whatever object was registered for the interface, or null if
        /// nothing was. GetWorkspaceSelectorHandler and GetSelectorHandler look up the same key and
        /// return the same object.
        /// </summary>
        public IWorkspaceHandler GetWorkspaceHandler()
        {
            return (IWorkspaceHandler)LocalHandlers.GetWorkspaceServer(typeof(IWorkspaceHandler));
        }

        public IWorkspaceTreeHandler GetWorkspaceTreeHandler()
        {
            return (IWorkspaceTreeHandler)LocalHandlers.GetWorkspaceServer(typeof(IWorkspaceTreeHandler));
        }

        public ISelectorHandler GetWorkspaceSelectorHandler()
        {
            return (ISelectorHandler)LocalHandlers.GetWorkspaceServer(typeof(ISelectorHandler));
        }

        public IOperationsHandler GetOperationsHandler()
        {
            return (IOperationsHandler)LocalHandlers.GetWorkspaceServer(typeof(IOperationsHandler));
        }

        public ISelectorHandler GetSelectorHandler()
        {
            return (ISelectorHandler)LocalHandlers.GetWorkspaceServer(typeof(ISelectorHandler));
        }

        public IServerHandler GetServerHandler()
        {
            return (IServerHandler)LocalHandlers.GetWorkspaceServer(typeof(IServerHandler));
        }

        /// <summary>
        /// The byte count comes from the proxy's invoke method. An object that is not a protocol
        /// proxy, such as a registered external handler, is logged and reported as 0.
        /// </summary>
        public static ulong GetRecvBytes(object proxy)
        {
            if (!(proxy is IPlasticProtocolProxy))
            {
                mLog.ErrorFormat(
                    "Invalid type of proxy object: {0}",
                    proxy.GetType().Name);
                return 0;
            }

            return ((IPlasticProtocolProxy)proxy).GetInvokeMethod().GetRecvBytes();
        }

        /// <summary>
        /// Same pattern as GetRecvBytes, reading the sent counter instead.
        /// </summary>
        public static ulong GetSentBytes(object proxy)
        {
            if (!(proxy is IPlasticProtocolProxy))
            {
                mLog.ErrorFormat(
                    "Invalid type of proxy object: {0}",
                    proxy.GetType().Name);
                return 0;
            }

            return ((IPlasticProtocolProxy)proxy).GetInvokeMethod().GetSentBytes();
        }

        /// <summary>
        /// Returns server security mode from the server. This is used when login to the server. When calling to it,
        /// the current configuration file is not loaded so if the configuration file mode is SSO by example, 
        /// this will return NONE.
        /// </summary>
        /// <param name="server">Plasticserver url from wich will ask for the mode.</param>
        /// <returns>Server configuration from the server.</returns>
        public SEIDWorkingMode GetServerSecurityWorkingMode(string server)
        {
            // The helper talks to the server under an empty call context, with fixed credentials,
            // so this works before any login has happened.
            return GetServerSecurityMode.Get(
                server,
                mClientConfig,
                mCreateClientTransport,
                mBuildPlasticServer);
        }

        public SEID GetSEIDFromServer(string server, string user, string password)
        {
            // Runs an unauthenticated security handler call under a temporarily emptied call
            // context. The password is forwarded exactly as given, so FromUpServer and
            // FromLdapServer cipher it before calling here.
            return GetFromServerUsingEmptyCallContext.GetSEID(
                server,
                user,
                password,
                mCreateClientTransport,
                mBuildPlasticServer,
                mServerAliases,
                mAuthTokenCache);
        }

        public OidcSignInInfo GetOidcSignInUrlFromServer(string server, Guid state)
        {
            // Same empty-context, unauthenticated path as GetSEIDFromServer. The state value is
            // forwarded to the server's sign-in request unchanged.
            return GetFromServerUsingEmptyCallContext.GetOidcSignInUrl(
                server,
                state,
                mCreateClientTransport,
                mBuildPlasticServer,
                mServerAliases,
                mAuthTokenCache);
        }

        public DnsResolveNameToIp GetDnsResolve()
        {
            return mDnsNameToIp;
        }

        public Credentials GetRemoteCreds(string serverUrl)
        {
            // Tube servers get fixed tube credentials before the URL is parsed at all. Other URLs
            // go to GetCredentials together with the config's login info, this object for
            // credential callbacks, the token cache and the profile manager.
            if (TubeCredentials.IsTubeServer(serverUrl))
                return TubeCredentials.Build();

            PlasticServer plasticServer = mBuildPlasticServer.FromString(serverUrl);
            return GetCredentials.Get(
                plasticServer,
                GetLoginInfoFromClientConf(),
                this,
                mAuthTokenCache,
                mProfileManager);
        }

        public Credentials GetRemoteCredsForProfile(ServerProfile profile)
        {
            PlasticServer plasticServer = mBuildPlasticServer.FromString(profile.Server);
            return GetCredentials.GetFromProfile(profile, plasticServer, this, mAuthTokenCache);
        }

        public SEID GetRemoteSEIDForServer(string server)
        {
            // Without a profile for the server, the default user's SEID is used. With a profile,
            // the cached credentials for that profile's server are reused, or computed once and
            // stored.
            ServerProfile profile = mProfileManager.GetProfileForServer(server);
            if (profile == null)
                return GetUserInfo().GetCurrentSEID();

            return mCredentialsCache.GetCredentialsFromProfile(profile, this).User;
        }

        public IPlasticWebRestApi GetWebRestApiInstance()
        {
            return mRestApi;
        }

        public string BuildWebApiTokenForCloudEditionDefaultUser()
        {
            // Takes the first token built for the default user, or an empty string when none could
            // be built.
            List<string> tokens = BuildWebApiTokensForCloudEditionDefaultUser();

            if (tokens.Count == 0)
                return string.Empty;

            return tokens[0];
        }

        /// <summary>
        /// Returns an empty list when the config is uninitialized and for working modes other than
        /// LDAP, SSO and OIDC. LDAP yields exactly one token, from the user and password parsed out
        /// of the security config. SSO and OIDC yield one token per cached cloud token for the user
        /// named by the security config, so the list can hold several entries.
        /// </summary>
        public List<string> BuildWebApiTokensForCloudEditionDefaultUser()
        {
            List<string> tokens = new List<string>();

            if (!mClientConfig.IsInitialized())
                return tokens;

            // Test: PlasticWebRestApiTest.WebApi_LDAP_ExecutedWhenCloud_WithSeidWorkingMode
            if (mClientConfig.GetSEIDWorkingMode() == SEIDWorkingMode.LDAPWorkingMode)
            {
                LdapParameters ldapParameters = LdapParameters.FromString(mClientConfig.GetSecurityConfig());
                tokens.Add(BuildWebApiToken.FromUserPassword(ldapParameters.username, ldapParameters.password));
                return tokens;
            }

            // Test: PlasticWebRestApiTest.WebApi_SSO_ExecutedWhenCloud_WithSeidWorkingMode
            if (mClientConfig.GetSEIDWorkingMode() != SEIDWorkingMode.SSOWorkingMode &&
                mClientConfig.GetSEIDWorkingMode() != SEIDWorkingMode.OIDCWorkingMode)
                return tokens;

            List<string> tokensForDefaultUser;
            // For SSO and OIDC, the security config string serves both as the user for the token
            // lookup and as the user half of each built token.
            if (!mAuthTokenCache.TryFindTokensForCloudServerByUser(mClientConfig.GetSecurityConfig(), out tokensForDefaultUser))
                return tokens;

            foreach (string token in tokensForDefaultUser)
            {
                tokens.Add(
                    BuildWebApiToken.FromUserPassword(
                        mClientConfig.GetSecurityConfig(),
                        token));
            }

            return tokens;
        }

        /// <summary>
        /// Per-server variant of the default-user builder. LDAP ignores the server, because its
        /// token comes from the parsed security config. SSO and OIDC use the cached token for this
        /// server and user, and give an empty string when there is none, as every other mode does.
        /// </summary>
        public string BuildWebApiTokenForCloudEditionForUser(
            string server,
            SEIDWorkingMode workingMode,
            string securityConfig)
        {
            if (workingMode == SEIDWorkingMode.LDAPWorkingMode)
            {
                LdapParameters ldapParameters = LdapParameters.FromString(securityConfig);
                return BuildWebApiToken.FromUserPassword(ldapParameters.username, ldapParameters.password);
            }

            if (workingMode != SEIDWorkingMode.SSOWorkingMode &&
                workingMode != SEIDWorkingMode.OIDCWorkingMode)
                return string.Empty;

            string token;
            string externalId;
            // The external id returned by the cache is not needed here.
            if (!mAuthTokenCache.TryGetToken(server, securityConfig, out token, out externalId))
            {
                return string.Empty;
            }

            return BuildWebApiToken.FromUserPassword(securityConfig, token);
        }

// IGetCredentials

        Credentials IGetCredentials.FromProfile(ServerProfile profile)
        {
            // LDAP profiles are recalculated on every call, which overwrites the cached entry.
            // Other modes reuse the cached credentials once they have been computed. A CmException
            // is logged and becomes null; other exception types propagate to the caller.
            try
            {
                if (profile.GetSEIDWorkingMode() == SEIDWorkingMode.LDAPWorkingMode)
                    return mCredentialsCache.RecalculateCredentials(profile, this);

                return mCredentialsCache.GetCredentialsFromProfile(profile, this);
            }
            catch (CmException ex)
            {
                mLog.DebugFormat("Error trying to get credentials from profiles: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Falls back to the caller's original credentials when the alias has no profile or when
        /// anything throws. When a profile exists, the credentials are always recalculated rather
        /// than read from the cache.
        /// </summary>
        Credentials IGetCredentials.ForAlias(PlasticServer alias, Credentials originalCredentials)
        {
            try
            {
                if (alias.IsTube)
                    return TubeCredentials.Build();

                ServerProfile profile = mProfileManager.GetProfileForServer(alias.OriginalUrl);

                if (profile == null)
                    return originalCredentials;

                return mCredentialsCache.RecalculateCredentials(profile, this);
            }
            catch (Exception ex)
            {
                mLog.DebugFormat(
                    "The credentials for alias {0} cannot be obtained. The original server credentials will be used. Error: {1}",
                    alias.OriginalUrl,
                    ex.Message);
                return originalCredentials;
            }
        }

        Credentials IGetCredentials.FromDefaultConfig()
        {
            // Yields null when there is no UserInfo, for example when none was injected and the
            // client config is not initialized.
            if (GetUserInfo() == null)
                return null;

            return GetUserInfo().RecalculateCredentialsIfModeIsLdap();
        }

        /// <summary>
        /// Renews by sending the stored SEID data and password back to the server for a new SEID,
        /// keeping the caller's working mode. Any failure is logged at debug level and turns into
        /// null instead of an exception.
        /// </summary>
        Credentials IGetCredentials.RenewFromToken(
            string serverToAuth,
            SEID seid,
            SEIDWorkingMode mode)
        {
            try
            {
                SEID newSeid = GetSEIDFromServer(serverToAuth, seid.Data, seid.Password);
                mLog.InfoFormat("Token renewed. Server: {0}. SeidData: {1}.", serverToAuth, seid.Data);
                return new Credentials(newSeid, mode);
            }
            catch (Exception ex)
            {
                mLog.DebugFormat("Error trying to renew token creds for {0}. {1}", seid.Data, ex.Message);
                return null;
            }
        }

        Credentials IGetCredentials.FromUpServer(
            PlasticServer server, string user, string password)
        {
            // The password goes through the one-way cipher, in FIPS-compliant form when the config
            // says so, before the SEID request. The LDAP variant below uses GetCipherPassword
            // instead.
            SEID seid = GetSEIDFromServer(
                server.OriginalUrl,
                user,
                CryptoServices.GetOneWayCipherPassword(password, ClientConfig.IsFIPSCompliant()));

            return new Credentials(seid, SEIDWorkingMode.UPWorkingMode);
        }

        Credentials IGetCredentials.FromLdapServer(
            PlasticServer server, string user, string password)
        {
            SEID seid = GetSEIDFromServer(
                server.OriginalUrl,
                user,
                CryptoServices.GetCipherPassword(password));

            return new Credentials(seid, SEIDWorkingMode.LDAPWorkingMode);
        }

        Credentials IGetCredentials.FromNotUserPasswordMode(
            PlasticServer server, SEIDWorkingMode serverWorkingMode)
        {
            // For working modes without a typed password, a retriever built for this server and
            // mode, with no security config, supplies the current user.
            UserInfo.IUserInfoRetriever retriever = UserInfoRetriever.CreateFromConfig(
                server.OriginalUrl,
                serverWorkingMode,
                securityConfig: null,
                cmConn: this);

            SEID seid = retriever.GetCurrentUser();

            return new Credentials(seid, serverWorkingMode);
        }

// Internal methods

        public BuildPlasticServer GetBuildPlasticServer()
        {
            return mBuildPlasticServer;
        }

        public ProfileManager GetProfileManager()
        {
            //this is used when we are in the middle of the login process
            // ahd userinfo has not been created. Plus we might be in a scenario
            // in which the actual default user is not the one, so no point in loading
            // it.
            if (GetUserInfo() == null)
            {
                if (mClientConfig.IsInitialized())
                {
                    mProfileManager.SetUserInfoIfNotSet(GetUserInfo());
                }
            }
            else
            {
                // When a UserInfo is available, it is offered to the profile manager through
                // SetUserInfoIfNotSet before the manager is returned.
                mProfileManager.SetUserInfoIfNotSet(GetUserInfo());
            }

            return mProfileManager;
        }

        public string GetAccessToken(string server, string user)
        {
            string token;
            string externalId;
            // Returns null, not an empty string, when the cache has no token for this server and
            // user. The external id is discarded.
            if (mAuthTokenCache.TryGetToken(server, user, out token, out externalId))
                return token;

            return null;
        }

        public void SaveAccessToken(string server, string user, string accessToken)
        {
            // The user name is stored twice, both as the token's user and as its external id.
            mAuthTokenCache.SetToken(server, user, accessToken, user);
        }

        public void DeleteAccessToken(string server, string user)
        {
            mAuthTokenCache.InvalidateToken(server, user);
        }

        public void RemoveCredentials(ServerProfile profile)
        {
            // Drops the cached entry for the profile's server, so the next
            // GetCredentialsFromProfile call computes credentials again.
            mCredentialsCache.RemoveCredentials(profile);
        }

        /// <summary>
        /// This is used by unit tests 
        /// </summary>
        public static CmConnection mInstance = null;

        static readonly ILog mLog = LogManager.GetLogger("CmConnection");

        /// <summary>
        /// Guards creation and replacement of mInstance. Get also reads mInstance once outside the
        /// lock before taking it.
        /// </summary>
        static object mInitializationLock = new object();
        /// <summary>
        /// Keyed by interface type. Any entry at all disables InitCallContext for every interface,
        /// not just for the registered one.
        /// </summary>
        Dictionary<Type, object> mExternalHandlers = new Dictionary<Type, object>();

        /// <summary>
        /// May be uninitialized, so many paths check IsInitialized before reading settings from it.
        /// </summary>
        ClientConfig mClientConfig;

        /// <summary>
        /// Also handed to the auth token cache when that cache is built in the constructor.
        /// </summary>
        CredentialsCache mCredentialsCache = new CredentialsCache();
        /// <summary>
        /// Each protocol proxy built by this class gets a new ClientTransport from this factory.
        /// Testing factories supply their own.
        /// </summary>
        ICreateClientTransport mCreateClientTransport;

        WorkspaceHandlers mWorkspaceHandlers = new WorkspaceHandlers();

        // avoid asking for the server's config every login
        SslSupportedByServer mSslSupportedByServer = new SslSupportedByServer();

        // avoid asking for the server's capabilities every login
        CallContextMsgSupportByServer mCallContextMsgSupportByServer = new CallContextMsgSupportByServer();

        /// <summary>
        /// Assigned only by the testing factories; otherwise GetUserInfo falls back to
        /// UserInfo.Get().
        /// </summary>
        UserInfo mUserInfo;
        /// <summary>
        /// Shared with every transport the production factory creates. It is null in testing mode,
        /// which is what GetDnsResolve then returns.
        /// </summary>
        DnsResolveNameToIp mDnsNameToIp;

        BuildPlasticServer mBuildPlasticServer;

        /// <summary>
        /// Null for instances built in testing mode, which is why the credential setters check it
        /// before use.
        /// </summary>
        ResolveCloudServer mResolveCloudServer;

        /// <summary>
        /// Lets lookups replace a parsed server with its alias target; see GetServerToUse.
        /// </summary>
        ServerAliases mServerAliases;

        ProfileManager mProfileManager;

        PlasticWebRestApi mRestApi;

        /// <summary>
        /// Outside testing it is loaded from the tokens file path given to the constructor, and its
        /// lookups feed both credential resolution and web API token building.
        /// </summary>
        IAuthTokenCache mAuthTokenCache;
    }
}
