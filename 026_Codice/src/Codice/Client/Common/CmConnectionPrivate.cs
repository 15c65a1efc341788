/*
 * Holds the private side of the connection: the constructor that wires the collaborators, the
 * per-server credentials cache, the transport factory and the proxy-building path. Outside
 * testing, the constructor builds the server parser, aliases, profile manager, token cache and
 * cloud region resolver in dependency order. It then builds a transport factory that captures the
 * shared SSL and call-context capability caches, the optional LZ4 buffer pool, the DNS resolver,
 * the timeout and the resolver. A remote proxy is made by parsing the server name, rejecting
 * PlasticServer.Invalid, creating an invoke method over a new transport that authenticates against
 * a chosen server, and asking ProxyCreator for the named remote object. Credentials are cached per
 * server with one lock on the map and another on each entry.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Interfaces;
using Codice.Client.Commands;
using Codice.Client.Common.Connection;
using static Codice.Client.Common.Connection.GetCredentials;
using Codice.Client.Common.Connection.ServerAlias;
using Codice.Client.Common.WebApi;
using PlasticGui.WebApi;
using Codice.CM.SEIDInfo;
using Codice.LogWrapper;
using Codice.Utils;

using PlasticPipe;
using PlasticPipe.Client;
using PlasticPipe.PlasticProtocol;
using PlasticPipe.PlasticProtocol.Client;
using PlasticPipe.PlasticProtocol.Client.Proxies;
using PlasticPipe.PlasticProtocol.Messages;
using System.Net.Http;
using Codice.Utils.Buffers;

namespace Codice.Client.Common
{
    public partial class CmConnection
    {
        /// <summary>
        /// Lets the testing entry points substitute how transports are made; the production
        /// implementation below builds a new ClientTransport on every call.
        /// </summary>
        public interface ICreateClientTransport
        {
            ClientTransport Create();
        }

        class CreateClientTransport : ICreateClientTransport
        {
            internal CreateClientTransport(
                SslSupportedByServer sslSupportedByServer,
                CallContextMsgSupportByServer callContextMsgSupportByServer,
                FlexibleBufferPool lz4BufferPool,
                DnsResolveNameToIp dnsNameToIp,
                int connTimeoutMillisec,
                ResolveCloudServer resolveCloudServer)
            {
                mSslSupportedByServer = sslSupportedByServer;
                mCallContextMsgSupportByServer = callContextMsgSupportByServer;
                mLz4BufferPool = lz4BufferPool;

                mDnsNameToIp = dnsNameToIp;
                mConnTimeoutMillisec = connTimeoutMillisec;

                mResolveCloudServer = resolveCloudServer;
            }
        
            /// <summary>
            /// Each transport shares the captured capability caches, buffer pool, DNS resolver and
            /// cloud resolver, but gets its own new Active Directory negotiator.
            /// </summary>
            ClientTransport ICreateClientTransport.Create()
            {
                return ClientTransport.Create(
                    mSslSupportedByServer,
                    mCallContextMsgSupportByServer,
                    mLz4BufferPool,
                    new ClientTransport.ClientSideNegotiateActiveDirectory(),
                    mDnsNameToIp,
                    mConnTimeoutMillisec,
                    mResolveCloudServer);
            }

            readonly SslSupportedByServer mSslSupportedByServer;
            readonly CallContextMsgSupportByServer mCallContextMsgSupportByServer;
            readonly FlexibleBufferPool mLz4BufferPool;

            readonly DnsResolveNameToIp mDnsNameToIp;
            readonly int mConnTimeoutMillisec;

            readonly ResolveCloudServer mResolveCloudServer;
        }

        /// <summary>
        /// This class retrive local connection handlers.  The handlers are the ones that are
        /// in Codice.Plastic.Commands. They are used when the service is going to be accessed
        /// in a local connection, and proxies are used for all socket based communications.
        /// </summary>
        public class WorkspaceHandlers
        {
            /// <summary>
            /// Returns null for an unregistered interface. Callers cast the result, and a cast of
            /// null to an interface gives null, so a missing registration surfaces as null rather
            /// than as an exception.
            /// </summary>
            internal object GetWorkspaceServer(System.Type intf)
            {
                object obj;
                if ( mHandlers.TryGetValue(intf, out obj))
                    return mHandlers[intf];

                return null;
            }

            /// <summary>
            /// Register a handler. Please notice we need only one (no multiple workspaces).
            /// The first registered handler will stay, I mean: the same service can be registered
            /// mutiple times, but the first one wins.
            /// </summary>
            public void RegisterHandler(Type intf, object o)
            {
                if (!mHandlers.ContainsKey(intf))
                    mHandlers.Add(intf, o);
            }

            Dictionary<Type, object> mHandlers = new Dictionary<Type, object>();
        }

        internal static class EmptyCreds
        {
            /// <summary>
            /// Builds credentials whose SEID has empty data and no group flag, in the requested
            /// mode. InitCallContext uses them to seed call contexts.
            /// </summary>
            internal static Credentials Get(SEIDWorkingMode workingMode)
            {
                return new Credentials(new SEID(string.Empty, false), workingMode);
            }
        }

        /// <summary>
        /// Entries are keyed by profile.Server, so two profiles that point at the same server share
        /// a single cached credentials entry.
        /// </summary>
        internal class CredentialsCache
        {
            internal Credentials GetCredentialsFromProfile(
                ServerProfile profile,
                CmConnection cmConnection)
            {
                CacheEntry entry;

                lock (mCache)
                {
                    // The entry is created under the map lock, and credentials are computed under
                    // the entry's own lock. This keeps the map lock short, so a slow user lookup
                    // for one server does not block other servers. Concurrent callers for the same
                    // server wait on one entry and reuse the first result.
                    if (!mCache.TryGetValue(profile.Server, out entry))
                    {
                        entry = new CacheEntry(profile.Server, null);
                        mCache.Add(profile.Server, entry);
                    }
                }

                lock (entry)
                {
                    // A computed entry is returned as it is. RecalculateCredentials and
                    // RemoveCredentials replace it, and UpdateAuthToken changes its token.
                    if (entry.Creds != null)
                        return entry.Creds;

                    UserInfo.IUserInfoRetriever retriever =
                        UserInfoRetriever.CreateFromConfig(
                            profile.Server, profile.GetSEIDWorkingMode(), 
                            profile.SecurityConfig, cmConnection);

                    // If GetCurrentUser throws, Creds stays null, so the next call for this server
                    // tries again.
                    entry.Creds = new Credentials(
                        retriever.GetCurrentUser(), profile.GetSEIDWorkingMode());

                    mLog.InfoFormat(
                        "Calculated credentials for profile [{0}] to connect to [{1}].",
                        profile.Name, profile.Server);

                    return entry.Creds;
                }
            }

            /// <summary>
            /// Uses the same two-level locking as GetCredentialsFromProfile, but it recomputes and
            /// overwrites the entry even when credentials are already cached.
            /// </summary>
            internal Credentials RecalculateCredentials(
                ServerProfile profile,
                CmConnection cmConnection)
            {
                CacheEntry entry;

                lock (mCache)
                {
                    if (!mCache.TryGetValue(profile.Server, out entry))
                    {
                        entry = new CacheEntry(profile.Server, null);
                        mCache.Add(profile.Server, entry);
                    }
                }

                lock (entry)
                {
                    UserInfo.IUserInfoRetriever retriever =
                        UserInfoRetriever.CreateFromConfig(
                                    profile.Server, profile.GetSEIDWorkingMode(),
                                    profile.SecurityConfig, cmConnection);

                    entry.Creds = new Credentials(
                        retriever.GetCurrentUser(), profile.GetSEIDWorkingMode());

                    mLog.InfoFormat(
                        "Recalculated credentials for profile [{0}] to connect to [{1}].",
                        profile.Name, profile.Server);

                    return entry.Creds;
                }
            }

            internal void UpdateAuthToken(string server, string token)
            {
                CacheEntry entry;

                lock (mCache)
                {
                    // Servers with no entry, or whose entry has never been computed, are left
                    // alone instead of being seeded with a bare token.
                    if (!mCache.TryGetValue(server, out entry))
                        return;
                }

                lock (entry)
                {
                    if (entry.Creds == null)
                        return;

                    mLog.InfoFormat(
                        "Updated token for connecting to [{0}]", server);

                    // The replacement SEID keeps the cached data and group flag and carries the
                    // new token.
                    entry.Creds.User = new SEID(entry.Creds.User.Data, entry.Creds.User.IsGroup, token);
                }
            }

            internal void RemoveCredentials(ServerProfile profile)
            {
                lock (mCache)
                {
                    // Removing a server that has no entry does nothing, because Dictionary.Remove
                    // just returns false.
                    mCache.Remove(profile.Server);
                }
            }

            class CacheEntry
            {
                internal readonly string Server;
                internal Credentials Creds;

                internal CacheEntry(string server, Credentials creds)
                {
                    Server = server;
                    Creds = creds;
                }
            }

            /// <summary>
            /// Access to this map is guarded by locking the map itself; each entry is then locked
            /// separately.
            /// </summary>
            Dictionary<string, CacheEntry> mCache = new Dictionary<string, CacheEntry>();
        }

        protected CmConnection(
            ClientConfig clientConfig,
            string tokensConfFilePath,
            string cloudRegionsConfFilePath,
            bool testing)
        {
            mClientConfig = clientConfig;

            // Testing mode stops here. The testing factories assign collaborators afterwards, and
            // anything they do not assign stays null.
            if (testing)
                return;

            mBuildPlasticServer = new BuildPlasticServer();

            mServerAliases = ServerAliases.Create(
                ServerAliasLoader.Load(mBuildPlasticServer));

            mProfileManager = ProfileManager.Create(mBuildPlasticServer);
            mRestApi = new PlasticWebRestApi();

            // The parser's cloud server is overridden only when the config gives a non-empty
            // alternative.
            if(!string.IsNullOrEmpty(mClientConfig.GetAlternativeCloudServer())) {
                mBuildPlasticServer.SetAlternativeCloudServer(
                    mClientConfig.GetAlternativeCloudServer());
            }


            // LZ4 buffers are used only when the config is initialized and enables them. Otherwise
            // the transport factory receives null.
            FlexibleBufferPool lz4BufferPool = null;

            int connTimeoutMillisec = GetConnTimeoutMillisec(mClientConfig);

            if (mClientConfig.IsInitialized() && mClientConfig.EnableLz4InPlasticProto())
                lz4BufferPool = FlexibleBufferPool.Shared;

            // Only an initialized config that asks to leave connections open skips the collector.
            // In every other case, including an uninitialized config, the pool collector is
            // started.
            if (mClientConfig.IsInitialized() && mClientConfig.EnableLeaveConnectionsOpen())
            {
                mLog.InfoFormat(
                    "Connection collector is not enabled. Connections will not be closed");
            }
            else
            {
                ClientConnectionPool.StartConnectionCollector();
            }

            mDnsNameToIp = new DnsResolveNameToIp();

            // The cloud resolver takes the token cache and profile manager, and the transport
            // factory takes the resolver, so these three must be built in exactly this order.
            mAuthTokenCache = AuthTokenCache.CreateFromFile(
                tokensConfFilePath,
                mCredentialsCache,
                mBuildPlasticServer);

            mResolveCloudServer = new ResolveCloudServer(
                cloudRegionsConfFilePath,
                clientConfig,
                mProfileManager,
                mBuildPlasticServer,
                new GetCloudRegionWebApi(),
                mAuthTokenCache,
                this);

            mCreateClientTransport = new CreateClientTransport(
                mSslSupportedByServer,
                mCallContextMsgSupportByServer,
                lz4BufferPool,
                mDnsNameToIp,
                connTimeoutMillisec,
                mResolveCloudServer);
        }

        /// <summary>
        /// Overridable hook for making a proxy. Here the target server is also the server used for
        /// authentication.
        /// </summary>
        protected virtual object CreateProxy(string serverName, string objectName)
        {
            PlasticServer plasticServer = mBuildPlasticServer.FromString(serverName);
            return DoCreateProxyWithMethodRetry(plasticServer, objectName, plasticServer);
        }

        /// <summary>
        /// Used by GetCacheHandler. The proxy talks to one server but authenticates against
        /// another.
        /// </summary>
        protected virtual object GetAuthenticableServerProxy(
            string serverName,
            string objectName,
            string authServerName)
        {
            PlasticServer plasticServer = mBuildPlasticServer.FromString(serverName);
            PlasticServer authServer = mBuildPlasticServer.FromString(authServerName);

            return DoCreateProxyWithMethodRetry(plasticServer, objectName, authServer);
        }

        static PlasticServer GetServerToUse(
            string serverUrl,
            BuildPlasticServer buildPlasticServer,
            ServerAliases serverAliases)
        {
            // Gives the alias target when the parsed server has an alias, and otherwise the parsed
            // server itself.
            PlasticServer plasticServer = buildPlasticServer.FromString(serverUrl);
            ServerAlias alias = serverAliases.GetAlias(plasticServer);

            return alias == null ? plasticServer : alias.Alias;
        }

        object DoCreateProxyWithMethodRetry(
            PlasticServer plasticServer, string objectName, PlasticServer authServer)
        {
            // Only the target server is checked here; the auth server is passed on without this
            // validation.
            if (plasticServer == PlasticServer.Invalid)
                throw new CmException("ERROR_INCORRECT_REPSERVERSPEC", plasticServer.OriginalUrl);

            return CreatePlasticProtocolProxy(plasticServer, objectName, authServer);
        }

        /// <summary>
        /// Basically maps the interface to the remote object to create
        /// </summary>
        /// <param name="intf"></param>
        protected static string GetRemoteObjectNameFromType(System.Type intf)
        {
            // Linear type-to-name mapping. An interface that is not listed yields null, and that
            // null reaches CreateProxy as the object name.
            if (intf == typeof(IRepositoryHandler))
                return "RepositoryHandler";

            if (intf == typeof(IBranchHandler))
                return "BranchHandler";

            if (intf == typeof(IItemHandler))
                return "ItemHandler";

            if (intf == typeof(IMarkerHandler))
                return "MarkerHandler";

            if (intf == typeof(ISecurityHandler))
                return "SecurityHandler";

            if (intf == typeof(ILinkHandler))
                return "LinkHandler";

            if (intf == typeof(IReplicationHandler))
                return "ReplicationHandler";

            if (intf == typeof(IAttributeHandler))
                return "AttributeHandler";

            if (intf == typeof(IReviewHandler))
                return "ReviewHandler";

            if (intf == typeof(ILockHandler))
                return "LockHandler";

            if (intf == typeof(ITriggerHandler))
                return "TriggerHandler";

            if (intf == typeof(IInfoHandler))
                return "InfoHandler";

            if (intf == typeof(ICloudWorkspaceHandler))
                return "CloudWorkspaceHandler";

            return null;
        }

        void InitCallContext(string server)
        {
            // Returns early, leaving the thread's context untouched, when any external handler is
            // registered or when running in web UI mode.
            if (mExternalHandlers.Count > 0)
                return;

            if (ClientConfig.IsWebUI())
                return;

            if (!mClientConfig.IsInitialized())
            {
                // by default, name + password is used for the call context credentials
                if (!CmCallContext.Current.IsInitialized())
                {
                    // Only a context that is not yet initialized is seeded here; an existing
                    // context is kept as it is when there is no client config.
                    CmCallContext.Current.SetCredentials(EmptyCreds.Get(
                        SEIDWorkingMode.NameIDWorkingMode));
                }

                return;
            }

            // With an initialized config, the credentials are replaced by empty ones of the
            // configured mode each time this runs. InitCallContextWithDefaultUser avoids that for
            // contexts that already carry a user.
            CmCallContext.Current.SetCredentials(EmptyCreds.Get(
                mClientConfig.GetSEIDWorkingMode()));
        }

        object CreateProxyToRemoteObject(System.Type intf, string serverName)
        {
            // The context is set up before the external handler lookup, although InitCallContext
            // returns at once whenever any external handler exists.
            InitCallContext(serverName);

            object local;
            if (mExternalHandlers.TryGetValue(intf, out local))
                return local;

            string remoteObjectName = GetRemoteObjectNameFromType(intf);

            return CreateProxy(serverName, remoteObjectName);
        }

        object CreatePlasticProtocolProxy(
            PlasticServer plasticServer, string objectName, PlasticServer serverToAuth)
        {
            // A new transport is created for each proxy. serverToAuth, not the target, is used for
            // authentication, together with the config's login info, this connection for
            // credential callbacks, the aliases, the token cache and the profile manager.
            IInvokeMethod invokeMethod = Codice.Client.Common.Connection.PlasticProtocolCmProxy.CreateForNormalCall(
                mCreateClientTransport.Create(),
                serverToAuth,
                GetLoginInfoFromClientConf(),
                this,
                mServerAliases,
                mAuthTokenCache,
                mProfileManager);

            // ProxyCreator binds the named remote object to the target server, using the invoke
            // method built above.
            return ProxyCreator.Create(objectName, plasticServer, invokeMethod);
        }

        UserInfo GetUserInfo()
        {
            // An injected test UserInfo takes precedence. Otherwise the result is null for an
            // uninitialized config, and the UserInfo.Get() result in any other case.
            if (mUserInfo != null)
                return mUserInfo;

            if (!mClientConfig.IsInitialized())
                return null;

            return UserInfo.Get();
        }

        static int GetConnTimeoutMillisec(ClientConfig clientConfig)
        {
            // An uninitialized config gives 3000 ms; otherwise the configured socket connect
            // timeout is used.
            if (!clientConfig.IsInitialized())
                return 3000;

            return clientConfig.GetSocketConnectTimeoutMillisec();
        }

        ClientConfLoginInfo GetLoginInfoFromClientConf()
        {
            // The default server, working mode and security config are read only from an
            // initialized config; otherwise empty login info is returned.
            if (mClientConfig.IsInitialized())
                return ClientConfLoginInfo.Create(
                    mClientConfig.GetDefaultServer(),
                    mClientConfig.GetSEIDWorkingMode(),
                    mClientConfig.GetSecurityConfig());

            return ClientConfLoginInfo.Empty();
        }
    }
}
