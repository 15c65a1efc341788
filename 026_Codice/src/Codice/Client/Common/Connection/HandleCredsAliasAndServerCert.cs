/*
 * Runs a remote call through an IInvokeMethod and recovers from failures according to a RetryOn
 * mask. Invoke and InvokeGetCreds both go through DoInvoke. DoInvoke picks the credentials,
 * redirects the call to an active server alias, and sets the organization on the shared
 * CmCallContext; it restores the organization and credentials afterwards. On failure,
 * InvokeRemoteMethod tries one recovery: new credentials for authentication errors, a switch to or
 * away from an alias for unreachable hosts, or a single repeat after handling a server
 * certificate. A process-wide listener is told about unreachable hosts that the alias switch could
 * not recover.
 */
using System;

using Codice.CM.Common;
using Codice.CM.SEIDInfo;
using Codice.LogWrapper;

using PlasticPipe;
using PlasticPipe.PlasticProtocol.Client;

using Codice.Client.Common.Connection.ServerAlias;

namespace Codice.Client.Common.Connection
{
    public static class HandleCredsAliasAndServerCert
    {
        /// <summary>
        /// Flags mask: values combine with |, e.g. Authentication | HostUnreachable is 0x0011, and
        /// Never (0) enables no recovery.
        /// </summary>
        [Flags]
        public enum RetryOn
        {
            Never = 0x0000, // 00000000
            Authentication = 0x0001, // 00000001
            HostUnreachable = 0x0010, // 00010000
            ServerCertificate = 0x0100, // 100000000
        };

        /// <summary>
        /// Receives host-unreachable failures that survived the alias retry; it is called on
        /// whichever thread made the failing call.
        /// </summary>
        public interface IHostUnreachableExceptionListener
        {
            void OnHostUnreachableException(
                Exception ex,
                PlasticServer plasticServer);
        }

        /// <summary>
        /// Sets the single process-wide listener; a later call replaces the earlier one, and null
        /// turns notifications off.
        /// </summary>
        public static void InitializeHostUnreachableExceptionListener(
            IHostUnreachableExceptionListener listener)
        {
            mHostUnreachableExceptionListener = listener;
        }

        /// <summary>
        /// DoInvoke calls ReplaceUrl with the active alias before the first Invoke, and the alias
        /// retry uses InvokeMethodOnNewServer with an explicit server. Whenever a method returns
        /// false it must set ex, because InvokeRemoteMethod reads its message and type.
        /// </summary>
        public interface IInvokeMethod
        {
            void ReplaceUrl(PlasticServer alias);
            bool Invoke(Credentials creds, out Exception ex);
            bool InvokeMethodOnNewServer(
                PlasticServer server, Credentials creds, out Exception ex);
        }

        /// <summary>
        /// A CmException counts as an authentication failure only when its KeyMessage is exactly
        /// "INVALID_CREDENTIALS"; any other exception type gives false.
        /// </summary>
        public static bool IsAuthenticationException(Exception e)
        {
            if (e is CmAuthenticationException)
                return true;

            if (e is CmException)
                return (e as CmException).KeyMessage == "INVALID_CREDENTIALS";

            return false;
        }

        /// <summary>
        /// Skips the credential lookup: the call runs with the credentials already in
        /// CmCallContext, loginInfo and getCredentials are null, and an empty user on a cloud
        /// server is not rejected before calling.
        /// </summary>
        public static void InvokeGetCreds(
            IInvokeMethod invoker,
            PlasticServer plasticServer,
            PlasticServer serverToAuthenticate,
            RetryOn retryOn,
            ServerAliases serverAliases,
            GetCredentials.IAuthTokenCache authTokenCache,
            ProfileManager profileManager)
        {
            DoInvoke(
                invoker, plasticServer, serverToAuthenticate, retryOn, null, null,
                serverAliases, authTokenCache, profileManager, DoInvokeMode.GetCredsCall);
        }

        /// <summary>
        /// Looks up credentials for serverToAuthenticate before the call, except in the web UI,
        /// then invokes and recovers; a failure left after recovery is thrown.
        /// </summary>
        public static void Invoke(
            IInvokeMethod invoker,
            PlasticServer plasticServer,
            PlasticServer serverToAuthenticate,
            RetryOn retryOn,
            GetCredentials.ClientConfLoginInfo loginInfo,
            GetCredentials.IGetCredentials getCredentials,
            ServerAliases serverAliases,
            GetCredentials.IAuthTokenCache authTokenCache,
            ProfileManager profileManager)
        {
            DoInvoke(
                invoker, plasticServer, serverToAuthenticate, retryOn, loginInfo, getCredentials,
                serverAliases, authTokenCache, profileManager, DoInvokeMode.Normal);
        }

        static void DoInvoke(
            IInvokeMethod invoker,
            PlasticServer plasticServer,
            PlasticServer serverToAuthenticate,
            RetryOn retryOn,
            GetCredentials.ClientConfLoginInfo loginInfo,
            GetCredentials.IGetCredentials getCredentials,
            ServerAliases serverAliases,
            GetCredentials.IAuthTokenCache authTokenCache,
            ProfileManager profileManager,
            DoInvokeMode doInvokeMode)
        {
            // Saved so the finally block can put the call context back as it was, whether the call
            // succeeds or throws.
            Credentials originalCreds =
                CmCallContext.Current.GetCredentials();

            string originalOrganization =
                CmCallContext.Current.GetOrganization();

            ServerAlias.ServerAlias currentServerAliasInUse =
                serverAliases.GetActiveAlias(plasticServer);

            // When the caller authenticates against the same server it calls, and that server has
            // an active alias, credentials are looked up for the alias instead.
            if (currentServerAliasInUse != null)
            {
                if (serverToAuthenticate.EqualsTo(plasticServer))
                {
                    serverToAuthenticate = currentServerAliasInUse.Alias;
                }
            }

            Credentials credentialsToUse = originalCreds;

            // In the web UI or in GetCredsCall mode the context credentials are used as they are;
            // a null lookup result also falls back to them.
            if (!ClientConfig.IsWebUI() && doInvokeMode == DoInvokeMode.Normal)
            {
                credentialsToUse = GetCredentials.
                    Get(serverToAuthenticate, loginInfo, getCredentials, authTokenCache, profileManager);

                if (credentialsToUse == null)
                    credentialsToUse = originalCreds;
            }

            string organization = plasticServer.Organization;
            bool isTube = plasticServer.IsTube;

            // The alias is read again after the credential lookup, and this second result decides
            // where the call goes and which alias the recovery logic is given.
            currentServerAliasInUse = serverAliases.GetActiveAlias(plasticServer);
            if (currentServerAliasInUse != null)
            {
                invoker.ReplaceUrl(currentServerAliasInUse.Alias);
                organization = currentServerAliasInUse.Alias.Organization;
                isTube = currentServerAliasInUse.Alias.IsTube;

                if (serverToAuthenticate.EqualsTo(plasticServer))
                {
                    serverToAuthenticate = currentServerAliasInUse.Alias;
                }
            }

            // Tube servers need ConfigureTube.Configure before the call is made.
            if (isTube)
                ConfigureTube.Configure();

            // The organization of the actual target, alias or original, stays in the shared
            // context for the duration of the call.
            CmCallContext.Current.SetOrganization(organization);

            try
            {
                Exception ex;

                // A false result means the call and any enabled recovery failed; the last
                // exception is rethrown, and the finally block restores the context first.
                if (!InvokeRemoteMethod(
                    invoker, plasticServer, serverToAuthenticate,
                    retryOn, loginInfo, getCredentials,
                    serverAliases, authTokenCache, profileManager,
                    credentialsToUse,
                    currentServerAliasInUse,
                    doInvokeMode,
                    out ex))
                    throw ex;
            }
            finally
            {
                CmCallContext.Current.SetOrganization(
                    originalOrganization);
                CmCallContext.Current.SetCredentials(
                    originalCreds);
            }
        }

        static bool InvokeRemoteMethod(
            IInvokeMethod invoker,
            PlasticServer plasticServer,
            PlasticServer serverToAuthenticate,
            RetryOn retryOn,
            GetCredentials.ClientConfLoginInfo loginInfo,
            GetCredentials.IGetCredentials getCredentials,
            ServerAliases serverAliases,
            GetCredentials.IAuthTokenCache authTokenCache,
            ProfileManager profileManager,
            Credentials creds,
            ServerAlias.ServerAlias currentServerAliasInUse,
            DoInvokeMode doInvokeMode,
            out Exception ex)
        {
            // Makes the call once and, on failure, tries at most one recovery path, checked in
            // order: authentication, then host unreachable, then server certificate. A failure
            // that matches none of the enabled paths returns false.
            ex = null;

            // A cloud server in normal mode with no user is not called at all; the failure is
            // built locally and goes through the same recovery checks below.
            if (doInvokeMode == DoInvokeMode.Normal &&
                EmptyCreds(creds) && plasticServer.IsCloud)
            {
                ex = new CmUserUnknownException("No user specified");
            }
            else
            {
                if (invoker.Invoke(creds, out ex))
                    return true;
            }

            // ex.Message is read here, so ex must be set whenever the invoker returns false.
            mLog.DebugFormat(
                "InvokeRemoteMethod failed. Server = {0}. Error = {1}. retryOn = {2}",
                plasticServer.OriginalUrl, ex.Message, retryOn);

            // Only one retry: the new credentials are used once with Invoke, and its result is
            // returned directly, without trying the alias or certificate paths. An authentication
            // error with this flag off falls through to the checks below.
            if (IsAuthenticationException(ex) &&
                Enabled(RetryOn.Authentication, retryOn))
            {
                Credentials newCredentials;
                if (!TryGetNewCredentials(
                    plasticServer, serverToAuthenticate,
                    loginInfo, creds,
                    ex, getCredentials,
                    authTokenCache, profileManager,
                    out newCredentials))
                {
                    return false;
                }

                mLog.InfoFormat(
                    "Invoking again the remote method with new credentials: [{0}]",
                    newCredentials.User.Data);

                return invoker.Invoke(
                    newCredentials, out ex);
            }

            if (Enabled(RetryOn.HostUnreachable, retryOn) &&
                PlasticMethodExceptionHandling.HostIsUnreachable(ex))
            {
                return HandleHostIsUnreachable(
                    invoker, plasticServer,
                    currentServerAliasInUse,
                    creds, getCredentials, serverAliases, ref ex);
            }

            // After the certificate is handled, the call is repeated with RetryOn.Never, so the
            // repeat gets no recovery of any kind and the recursion stops after one level.
            if (Enabled(RetryOn.ServerCertificate, retryOn) &&
                ex is CmServerCertificateException)
            {
                PlasticMethodExceptionHandling.HandleServerCertificate(
                    ex as CmServerCertificateException,
                    plasticServer.OriginalUrl);

                return InvokeRemoteMethod(
                    invoker, plasticServer, serverToAuthenticate,
                    RetryOn.Never, loginInfo, getCredentials,
                    serverAliases, authTokenCache, profileManager,
                    creds, currentServerAliasInUse,
                    doInvokeMode, out ex);
            }

            return false;
        }

        static bool TryGetNewCredentials(
            PlasticServer plasticServer,
            PlasticServer serverToAuthenticate,
            GetCredentials.ClientConfLoginInfo loginInfo,
            Credentials creds,
            Exception ex,
            GetCredentials.IGetCredentials getCredentials,
            GetCredentials.IAuthTokenCache authTokenCache,
            ProfileManager profileManager,
            out Credentials newCredentials)
        {
            // With no credentials the mode defaults to NameIDWorkingMode; the mode decides the
            // LDAP path below and is passed to the prompting helpers.
            SEIDWorkingMode workingMode = creds != null ?
                creds.Mode : SEIDWorkingMode.NameIDWorkingMode;

            // An expired token is renewed first; if renewal gives nothing, the generic
            // authentication-error handling asks for new credentials. This branch reads
            // creds.User, so creds must be set here.
            if (ex is CmTokenExpiredException)
            {
                mLog.DebugFormat("InvokeRemoteMethod. Token Expired for server:{0}. user:{1}.",
                    serverToAuthenticate.OriginalUrl, creds.User.Data);

                if (TryRenewExpiredToken(
                    serverToAuthenticate, loginInfo, creds,
                    getCredentials, authTokenCache, profileManager,
                    out newCredentials))
                    return true;

                return PlasticMethodExceptionHandling.TryGetNewCrendentialsForAuthenticationError(
                    plasticServer, serverToAuthenticate, loginInfo,
                    workingMode, profileManager, authTokenCache,
                    getCredentials, out newCredentials);
            }

            // An LDAP token rejected as an invalid password is replaced from the stored LDAP user
            // and password first; if that fails, or the error is a different one,
            // HandleAuthenticationMismatch decides.
            if (IsInvalidLdapToken(creds, ex, workingMode) &&
                TryGetNewCredentialsFromLdapUserPassword(
                    plasticServer, serverToAuthenticate, loginInfo,
                    getCredentials, authTokenCache, profileManager,
                    out newCredentials))
                return true;

            return PlasticMethodExceptionHandling.HandleAuthenticationMismatch(
                ex, plasticServer, serverToAuthenticate,
                loginInfo, profileManager, workingMode,
                authTokenCache, getCredentials,
                out newCredentials);
        }

        /// <summary>
        /// Builds LDAP credentials without asking the user. A saved profile for the server takes
        /// precedence, and the client configuration is used only when no profile exists. On success
        /// the new token is cached under the server URL and the LDAP user name from the security
        /// config.
        /// </summary>
        static bool TryGetNewCredentialsFromLdapUserPassword(
            PlasticServer plasticServer,
            PlasticServer serverToAuthenticate,
            GetCredentials.ClientConfLoginInfo loginInfo,
            GetCredentials.IGetCredentials getCredentials,
            GetCredentials.IAuthTokenCache authTokenCache,
            ProfileManager profileManager,
            out Credentials newCredentials)
        {
            newCredentials = null;

            try
            {
                ServerProfile profile = profileManager.GetProfileForServer(
                    serverToAuthenticate.OriginalUrl);

                if (profile != null)
                {
                    // A profile that exists but is not LDAP ends the search; the client
                    // configuration is not tried in that case.
                    if (profile.GetSEIDWorkingMode() != 
                        SEIDWorkingMode.LDAPWorkingMode)
                        return false;

                    newCredentials = getCredentials.FromProfile(profile);
                    if (newCredentials == null)
                        return false;

                    authTokenCache.SetToken(
                        serverToAuthenticate.OriginalUrl,
                        LdapParameters.FromString(profile.SecurityConfig).username,
                        newCredentials.User.Password,
                        newCredentials.User.Data);

                    return true;
                }

                if (loginInfo.IsEmpty())
                    return false;

                if (loginInfo.WorkingMode != 
                        SEIDWorkingMode.LDAPWorkingMode)
                    return false;

                // The client configuration applies only when its default server is this server,
                // compared case-insensitively, so "SERVER:8087" matches "server:8087".
                if (!plasticServer.OriginalUrl.Equals(
                        loginInfo.DefaultServer, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                newCredentials = getCredentials.FromDefaultConfig();

                if (newCredentials == null)
                    return false;

                authTokenCache.SetToken(
                    serverToAuthenticate.OriginalUrl,
                    LdapParameters.FromString(loginInfo.SecurityConfig).username,
                    newCredentials.User.Password,
                    newCredentials.User.Data);

                return true;
            }
            catch (CmException e)
            {
                // Rejected stored LDAP credentials are not an error here: false lets the caller go
                // on to ask for new ones, while any other CmException propagates.
                if (!(e is CmInvalidPasswordException) &&
                    !(e is CmInvalidCredentialsException) &&
                    e.KeyMessage != "INVALID_CREDENTIALS")
                {
                    throw;
                }

                mLog.DebugFormat(
                    "Configure LDAP user+password for '{0}' are not valid. Asking for a new ones.", 
                    plasticServer.OriginalUrl);
                return false;
            }
        }

        static bool IsInvalidLdapToken(
            Credentials creds, Exception ex, SEIDWorkingMode workingMode)
        {
            // True only when an LDAP user's password field holds a token and the server answered
            // with CmInvalidPasswordException; null creds or User give false.
            return ex is CmInvalidPasswordException &&
                workingMode == SEIDWorkingMode.LDAPWorkingMode &&
                creds != null && creds.User != null &&
                GetCredentials.IsToken(creds.User.Password);
        }

        static bool TryRenewExpiredToken(
            PlasticServer serverToAuthenticate,
            GetCredentials.ClientConfLoginInfo loginInfo,
            Credentials creds,
            GetCredentials.IGetCredentials getCredentials,
            GetCredentials.IAuthTokenCache authTokenCache,
            ProfileManager profileManager,
            out Credentials newCredentials)
        {
            // For modes other than SSO and OIDC, the stale token is dropped from the cache and
            // credentials are looked up again from scratch, without taking the lock.
            if (creds.Mode != SEIDWorkingMode.SSOWorkingMode &&
                creds.Mode != SEIDWorkingMode.OIDCWorkingMode)
            {
                authTokenCache.InvalidateToken(
                    serverToAuthenticate.OriginalUrl, creds.User.Data);

                newCredentials = GetCredentials.Get(
                    serverToAuthenticate, loginInfo,
                    getCredentials, authTokenCache, profileManager);

                return newCredentials != null;
            }

            // SSO and OIDC renewals are serialized on the token cache object, so concurrent calls
            // that hit the same expiry renew only once; lockWasTaken makes Exit run only if Enter
            // succeeded.
            bool lockWasTaken = false;
            GetCredentials.IAuthTokenCache syncObject = authTokenCache;
            try
            {
                System.Threading.Monitor.Enter(syncObject, ref lockWasTaken);

                // The cached token is compared with the password that just failed, since in token
                // modes the password field carries the token; a different cached value is a newer
                // token.
                string token;
                string oldToken;
                // Another thread just get a new token
                if (authTokenCache.TryGetToken(
                        serverToAuthenticate.OriginalUrl, creds.User.Data, out token, out oldToken)
                    &&
                    token != creds.User.Password)
                {
                    mLog.InfoFormat(
                        "The token was renewed by another concurrent call. Just use it. Server: {0}. SeidData: {1}.",
                        serverToAuthenticate.OriginalUrl,
                        creds.User.Data);
                    newCredentials = new Credentials(new SEID(creds.User.Data, false, token), creds.Mode);
                    return true;
                }

                // A null result means renewal failed: nothing is cached and false is returned.
                newCredentials = getCredentials.RenewFromToken(
                    serverToAuthenticate.OriginalUrl, creds.User, creds.Mode);

                // Note that we don't put the token in the cache when renewing a Cloud Edition broker token
                if (newCredentials != null && !serverToAuthenticate.IsLocalOnly)
                {
                    // The token is keyed by the server's original URL and the user data, the same
                    // pair TryGetToken is queried with above, so concurrent callers find it.
                    authTokenCache.SetToken(
                        serverToAuthenticate.OriginalUrl, newCredentials.User.Data,
                        newCredentials.User.Password, newCredentials.User.Data);
                }

                return newCredentials != null;
            }
            finally
            {
                if (lockWasTaken)
                {
                    System.Threading.Monitor.Exit(syncObject);
                }
            }
        }

        /// <summary>
        /// Runs the alias switch and tells the listener only about failures the switch could not
        /// recover.
        /// </summary>
        static bool HandleHostIsUnreachable(
            IInvokeMethod methodInvoker,
            PlasticServer plasticServer,
            ServerAlias.ServerAlias currentServerAliasInUse,
            Credentials creds,
            GetCredentials.IGetCredentials getCredentials,
            ServerAliases serverAliases,
            ref Exception ex)
        {
            bool result = RetryOnServerAliases(
                methodInvoker, plasticServer,
                currentServerAliasInUse, creds,
                getCredentials, serverAliases, ref ex);

            // The volatile field is read once into a local, so a concurrent
            // InitializeHostUnreachableExceptionListener cannot change it between the null check
            // and the call.
            IHostUnreachableExceptionListener listener = mHostUnreachableExceptionListener;
            if (!result && listener != null)
            {
                listener.OnHostUnreachableException(ex, plasticServer);
            }

            return result;
        }

        /// <summary>
        /// If an alias was in use, it is deactivated and the original server is called with the
        /// same credentials. Otherwise the server's configured alias, if there is one, is called
        /// with credentials adapted for it.
        /// </summary>
        static bool RetryOnServerAliases(
            IInvokeMethod methodInvoker,
            PlasticServer plasticServer,
            ServerAlias.ServerAlias currentServerAliasInUse,
            Credentials creds,
            GetCredentials.IGetCredentials getCredentials,
            ServerAliases serverAliases,
            ref Exception ex)
        {
            string originalOrganization =
                CmCallContext.Current.GetOrganization();

            if (currentServerAliasInUse != null)
            {
                mLog.DebugFormat(
                    "Handling host not found for server {0} alias of {1}. " +
                    "Going back to the original server {1}",
                    currentServerAliasInUse.Alias.OriginalUrl, plasticServer);

                serverAliases.DeactivateAlias(currentServerAliasInUse);

                return methodInvoker.InvokeMethodOnNewServer(
                    plasticServer, creds, out ex);
            }

            // No alias was active, so a configured alias for the server is looked up; without one
            // the original failure stands.
            currentServerAliasInUse = serverAliases.GetAlias(plasticServer);

            if (currentServerAliasInUse == null)
            {
                mLog.DebugFormat(
                    "No alias found for server {0}", plasticServer);
                return false;
            }

            mLog.DebugFormat("Handling host not found for server {0}. Will try with alias {1}",
                plasticServer, currentServerAliasInUse.Alias.OriginalUrl);

            try
            {
                CmCallContext.Current.SetOrganization(
                    currentServerAliasInUse.Alias.Organization);

                if (currentServerAliasInUse.Alias.IsTube)
                    ConfigureTube.Configure();

                // Without a credentials source the alias is called with null credentials, not with
                // the original ones.
                Credentials credentialsToUse = null;
                if (getCredentials != null)
                    credentialsToUse = getCredentials.
                        ForAlias(currentServerAliasInUse.Alias, creds);

                bool result = methodInvoker.InvokeMethodOnNewServer(
                    currentServerAliasInUse.Alias, credentialsToUse, out ex);

                // The alias is activated when the call succeeds, or when it fails for a reason
                // other than an unreachable host, since the alias host was reached. For example,
                // an authentication error keeps the alias active while the result is false.
                bool keepAlias = result;
                if (!keepAlias)
                    keepAlias = !PlasticMethodExceptionHandling.HostIsUnreachable(ex);

                if (keepAlias)
                    serverAliases.ActivateAlias(currentServerAliasInUse);

                return result;
            }
            finally
            {
                // Only the organization is restored here; DoInvoke's finally restores the
                // organization and the credentials again on the way out.
                CmCallContext.Current.SetOrganization(originalOrganization);
            }
        }

        static bool EmptyCreds(Credentials creds)
        {
            // True for null credentials, a null User, or Data equal to the empty string; a null
            // Data counts as not empty.
            return !(creds != null && creds.User != null) ||
                   creds.User.Data == string.Empty;
        }

        static bool Enabled(RetryOn error, RetryOn errors)
        {
            // True only when every bit of error is set in errors; Enabled(ServerCertificate,
            // 0x0011) computes 0x0100 & 0x0011 = 0, which is not 0x0100, so false.
            return ((error & errors) == error);
        }

        /// <summary>
        /// GetCredsCall is the mode InvokeGetCreds uses; Normal is used by Invoke.
        /// </summary>
        enum DoInvokeMode
        {
            Normal, GetCredsCall
        };

        /// <summary>
        /// Shared by all threads; volatile so a listener set on one thread is seen by callers on
        /// others.
        /// </summary>
        static volatile IHostUnreachableExceptionListener mHostUnreachableExceptionListener;

        static readonly ILog mLog = LogManager.GetLogger("CmProxy");
    }
}
