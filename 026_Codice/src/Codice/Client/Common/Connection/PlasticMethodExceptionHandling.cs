/*
 * Handles authentication failures and server certificate prompts for client calls. When a call
 * fails with an authentication mismatch, the code first decides whether a credentials prompt fits
 * the server. If it does, it asks the user through the registered GUI. It then updates or creates
 * the server profile, may rewrite the client config for OIDC, and caches any returned token. Each
 * answer is kept per server for two seconds, so failures for the same server inside that window
 * reuse it instead of prompting again. All state is static and shared by every thread, and
 * InitializeAskCredentialsUi must run before any prompt can be shown.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

using PlasticPipe;

using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.Common.Connection
{
    public static class PlasticMethodExceptionHandling
    {
        /// <summary>
        /// Controls whether a cancelled prompt (null credentials) is still stored in the
        /// recent-answers cache; it defaults to true, and then a second failure for the same server
        /// within two seconds gets null back without a new prompt.
        /// </summary>
        public static bool SaveEmptyCredentias
        {
            get { return mSaveEmptyCredentials; }
            set { mSaveEmptyCredentials = value; }
        }

        /// <summary>
        /// Registers the GUI used for prompts and records the calling thread as the GUI thread. It
        /// also empties the recent-answers cache, so answers given under an earlier GUI are not
        /// reused.
        /// </summary>
        public static void InitializeAskCredentialsUi(AskCredentialsToUser.IGui gui)
        {
            mAskCredentialsToUserGui = gui;
            mGuiThreadId = Thread.CurrentThread.ManagedThreadId;
            mRecentCredentialsEnteredByTheUser.Clear();
        }

        /// <summary>
        /// Unregisters only when the given GUI is the one currently registered, so cleanup by an
        /// older GUI leaves a newer registration in place.
        /// </summary>
        public static void CleanAskCredentialsUi(AskCredentialsToUser.IGui gui)
        {
            if (mAskCredentialsToUserGui == gui)
                mAskCredentialsToUserGui = null;
        }

        public static bool IsCredentialsHandlerInitialized()
        {
            return mAskCredentialsToUserGui != null;
        }

        public static AskCredentialsToUser.IGui GetCredentialsHandler()
        {
            return mAskCredentialsToUserGui;
        }

        /// <summary>
        /// Returns credentials for the server, or null when the user cancelled; the out values come
        /// from the same source as the result. A recent answer for the server is used first, and
        /// only otherwise is the user prompted through the registered GUI.
        /// </summary>
        internal static Credentials AskUserForCredentials(
            PlasticServer server,
            SEIDWorkingMode serverWorkingMode,
            AskCredentialsToUser.Reason reason,
            GetCredentials.IGetCredentials getCredentials,
            out bool userAskedToStoreProfile,
            out string userName,
            out string password)
        {
            bool isGuiThread = (Thread.CurrentThread.ManagedThreadId == mGuiThreadId);

            try
            {
                Credentials credentials;

                // Example: an answer for server X given at t=0s is returned again to a failure for
                // X at t=1.5s; at t=2.5s the entry is older than two seconds, gets pruned, and the
                // user is asked again.
                if (mRecentCredentialsEnteredByTheUser.TryObtainRecent(
                        server, DateTime.Now,
                        out credentials, out userAskedToStoreProfile, out userName, out password))
                {
                    mLog.DebugFormat("AskUserForCredentials. From recently asked. Server: {0}. User: {1}",
                        server.OriginalUrl, userName);
                    return credentials;
                }

                mLog.DebugFormat(
                "AskUserForCredentials. Ask the user. Server: {0}",
                server.OriginalUrl);

                credentials = AskCredentialsToUser.GetCredentials(
                    mAskCredentialsToUserGui, server, serverWorkingMode,
                    reason, getCredentials,
                    out userAskedToStoreProfile, out userName, out password);

                // A non-null answer is always recorded; a cancel (null) is recorded only while
                // SaveEmptyCredentias is true.
                if (NeedsToSaveCredentials(credentials))
                {
                    mRecentCredentialsEnteredByTheUser.Add(
                    server, credentials, userAskedToStoreProfile, userName,
                    password, DateTime.Now);
                }

                mLog.DebugFormat(
                "AskUserForCredentials. From user. Server: {0}. User: {1}",
                server.OriginalUrl, userName);

                return credentials;
            }
            finally
            {
            }
        }

        internal static bool HostIsUnreachable(Exception e)
        {
            return CmSocketError.IsUnreachableServerError(e);
        }

        /// <summary>
        /// Decides whether a prompt should be shown. The profile is looked up by
        /// serverToAuthenticate, while the default-server check uses server. With no profile, the
        /// result is false for empty login info, true for the default server only in SSO, LDAP or
        /// OIDC mode, and false otherwise. With a profile, the result is always true.
        /// </summary>
        static bool AskingForCorrectServer(
            SEIDWorkingMode serverWorkingMode,
            PlasticServer server,
            PlasticServer serverToAuthenticate,
            GetCredentials.ClientConfLoginInfo loginInfo,
            ProfileManager profileManager)
        {
            bool result = true;

            // Example: the profile is in SSO mode and the server asks for LDAP, so the result is
            // true and the profile is kept; a profile in any other mode that differs from the
            // requested one is deleted and saved away, so a new one gets created later.
            ServerProfile profile = profileManager.GetProfileForServer(serverToAuthenticate.OriginalUrl);
            try
            {
                if (profile == null)
                {
                    if (loginInfo.IsEmpty())
                    {
                        // the first time we 'click' a server
                        result = false;
                        return false;
                    }

                    // i.e. when the GUI application calls to get the auth modes of the
                    // default server from login.conf
                    if (server.OriginalUrl.Equals(
                            loginInfo.DefaultServer,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        if (loginInfo.WorkingMode == SEIDWorkingMode.SSOWorkingMode
                            || loginInfo.WorkingMode == SEIDWorkingMode.LDAPWorkingMode
                            || loginInfo.WorkingMode == SEIDWorkingMode.OIDCWorkingMode)
                        {
                            result = true;
                            return true;
                        }

                        result = false;
                    }

                    return result;
                }

                // when connecting to cloud server using ntlm (working mode 2) but they want ldap.
                // We need to allow the switch from working mode 2 to 1 (because it works).
                if (profile.GetSEIDWorkingMode() == SEIDWorkingMode.SSOWorkingMode
                    && serverWorkingMode == SEIDWorkingMode.LDAPWorkingMode)
                {
                    result = true;
                    return result;
                }

                // the server we are authenticating to (server) is not the expected one...
                // additionally authenticating in 'serverWorkingMode' mode is different than current profile's working mode: DIRTY HACK!!!
                if (profile.GetSEIDWorkingMode() != serverWorkingMode)
                {
                    // profile working mode '{0}' is different than authentication mode '{1}'. Removing profile to force refresh!
                    profileManager.DeleteProfile(profile.Name);
                    profileManager.Save();

                    result = true;
                    return result;
                }

                return result;
            }
            finally
            {
                // The result is false only on the no-profile paths, so the logged profile mode in
                // this warning is always "default".
                if (!result)
                {
                    mLog.WarnFormat(
                    "No credentials will be asked for [{0}] because it works in [{1}] " +
                    "but now it is getting a request for [{2}]. " +
                    "Most likely the exception is coming from a remote server contacted by [{0}]",
                    server.OriginalUrl,
                    profile != null ? profile.WorkingMode : "default",
                    serverWorkingMode);
                }
            }
        }

        /// <summary>
        /// When the exception is a CmAuthenticationMismatchException, the working mode it carries
        /// replaces the one passed in before the server check. A refused check yields false with
        /// null credentials and never shows a prompt.
        /// </summary>
        internal static bool HandleAuthenticationMismatch(
            Exception e,
            PlasticServer server,
            PlasticServer serverToAuth,
            GetCredentials.ClientConfLoginInfo loginInfo,
            ProfileManager profileManager,
            SEIDWorkingMode serverWorkingMode,
            GetCredentials.IAuthTokenCache authTokenCache,
            GetCredentials.IGetCredentials getCredentials,
            out Credentials credentials)
        {
            if (e is CmAuthenticationMismatchException)
                serverWorkingMode = ((CmAuthenticationMismatchException)e).ServerWorkingMode;

            if (!AskingForCorrectServer(
                serverWorkingMode, server, serverToAuth, loginInfo, profileManager))
            {
                credentials = null;
                return false;
            }

            return TryGetNewCrendentialsForAuthenticationError(
                server, serverToAuth, loginInfo, serverWorkingMode, profileManager,
                authTokenCache, getCredentials, out credentials);
        }

        /// <summary>
        /// Needs a registered GUI; without one it logs and returns false. It prompts for
        /// serverToAuth with reason ConnectToServer. It returns false when the user cancels and
        /// true otherwise, even in Manual and Tube modes, where no profile work is done.
        /// </summary>
        internal static bool TryGetNewCrendentialsForAuthenticationError(
            PlasticServer server,
            PlasticServer serverToAuth,
            GetCredentials.ClientConfLoginInfo loginInfo,
            SEIDWorkingMode serverWorkingMode,
            ProfileManager profileManager,
            GetCredentials.IAuthTokenCache authTokenCache,
            GetCredentials.IGetCredentials getCredentials,
            out Credentials credentials)
        {
            bool userAskedToStoreProfile;
            string userName;
            string password;
            string securityConfig;

            if (!IsCredentialsHandlerInitialized())
            {
                mLog.Warn("No credentials handler defined");
                credentials = null;
                return false;
            }

            credentials = AskUserForCredentials(
                serverToAuth, serverWorkingMode, AskCredentialsToUser.Reason.ConnectToServer,
                getCredentials,
                out userAskedToStoreProfile, out userName, out password);
            if (credentials == null) // The user clicked cancel
            {
                mLog.WarnFormat(
                    "The user didn't specify new credentials after the 'user unknown' error");
                return false;
            }

            if (credentials.Mode != SEIDWorkingMode.ManualWorkingMode && credentials.Mode != SEIDWorkingMode.TubeWorkingMode)
            {
                // Locking the shared profileManager keeps the profile update, the client config
                // save and the credentials removal together, so two threads handling failures at
                // once don't interleave them.
                lock (profileManager)
                {
                    securityConfig = UserInfo.GetSecurityConfigStr(credentials.Mode, userName, password);

                    ServerProfile profile = UpdateOrCreateProfile(
                        credentials, securityConfig, serverToAuth, profileManager, userAskedToStoreProfile);

                    // The client config is rewritten only for OIDC credentials on the default
                    // server from login info, and only when the security config string has
                    // changed.
                    if (NeedToUpdateOidcUserInClientConf(server, credentials, securityConfig, loginInfo))
                    {
                        ClientConfigData clientConfigData = ClientConfig.Get().GetClientConfigData();
                        clientConfigData.SecurityConfig = securityConfig;
                        ClientConfig.Get().Save(clientConfigData);

                        UserInfo.Reset();
                    }

                    CmConnection.Get().RemoveCredentials(profile);
                }
            }
            // The token check covers every mode, including Manual and Tube, and runs outside the
            // lock; the token is cached under the URL of serverToAuth and the entered user name.
            if (GetCredentials.IsToken(credentials.User.Password))
            {
                authTokenCache.SetToken(serverToAuth.OriginalUrl, userName, credentials.User.Password, credentials.User.Data);
            }

            return true;
        }

        /// <summary>
        /// Prompts run only for the validations the certificate asks for; a cancel on either prompt
        /// throws a plain Exception with the auth message, and nothing gets installed. When no
        /// certificate prompt was needed, acceptCertificate stays Cancel, so the certificate is
        /// installed without adding it to the store.
        /// </summary>
        internal static void HandleServerCertificate(
            CmServerCertificateException certEx,
            string serverName)
        {
            PlasticPipe.Certificates.CertOperationResult acceptCertificate =
                PlasticPipe.Certificates.CertOperationResult.Cancel;

            if (certEx.Certificate.NeedsUserCertValidation)
            {
                acceptCertificate =
                    PlasticPipe.Certificates.CertificateUi.AcceptServerCertificateForServer(certEx.Certificate);
                if (acceptCertificate == PlasticPipe.Certificates.CertOperationResult.Cancel)
                    throw new Exception(certEx.AuthExceptionMessage);
            }

            if (certEx.Certificate.NeedsUserHostValidation)
            {
                if (!PlasticPipe.Certificates.CertificateUi.AcceptInvalidHostname(
                        certEx.Certificate.CertHostname, certEx.Certificate.Hostname))
                    throw new Exception(certEx.AuthExceptionMessage);
            }

            CmConnection.Get().GetInfoHandler(serverName).
                         InstallServerCertificate(
                            certEx.Certificate,
                            acceptCertificate == PlasticPipe.Certificates.CertOperationResult.AddToStore);
        }

        /// <summary>
        /// All five conditions must hold, and a null loginInfo gives false. The security config
        /// comparison is exact and case-sensitive, while the server URL comparison ignores case.
        /// </summary>
        static bool NeedToUpdateOidcUserInClientConf (
            PlasticServer server,
            Credentials credentials,
            string securityConfig,
            GetCredentials.ClientConfLoginInfo loginInfo)
        {
            return
                credentials.Mode == SEIDWorkingMode.OIDCWorkingMode
                && loginInfo != null
                && loginInfo.WorkingMode == credentials.Mode
                && !loginInfo.SecurityConfig.Equals(securityConfig)
                && server.OriginalUrl.Equals(loginInfo.DefaultServer, StringComparison.OrdinalIgnoreCase);
        }

        static bool NeedsToSaveCredentials(Credentials credentials)
        {
            if (credentials != null)
                return true;

            return mSaveEmptyCredentials;
        }

        /// <summary>
        /// An existing profile is returned unchanged when its mode, security config and server
        /// (ignoring case) all match. Otherwise a new profile is built, keeping the existing name
        /// and connection type or creating a fresh profile when none exists. It is stored
        /// permanently only when the user asked to store it, and as a temporary profile otherwise.
        /// </summary>
        static ServerProfile UpdateOrCreateProfile(
            Credentials credentials,
            string securityConfig,
            PlasticServer serverToAuth,
            ProfileManager profileManager,
            bool userAskedToStoreProfile)
        {
            ServerProfile profile = profileManager.GetProfileForServer(serverToAuth.OriginalUrl);
            if (profile != null &&
                profile.GetSEIDWorkingMode() == credentials.Mode &&
                profile.SecurityConfig == securityConfig &&
                profile.Server.Equals(serverToAuth.OriginalUrl, StringComparison.OrdinalIgnoreCase))
            {
                return profile;
            }

            ServerProfile authProfile = profile == null ?
                ProfileManager.CreateProfile(serverToAuth.OriginalUrl, credentials.Mode, securityConfig) :
                new ServerProfile(profile.Name, serverToAuth.OriginalUrl, credentials.Mode.ToString(), securityConfig, profile.ConnectionType);
            if (userAskedToStoreProfile)
                profileManager.AddOrEditProfileByServer(authProfile);
            else
                profileManager.SaveTemporaryProfile(authProfile);
            return authProfile;
        }

        /// <summary>
        /// Stays null until InitializeAskCredentialsUi runs, and every prompt path checks or uses
        /// it.
        /// </summary>
        static AskCredentialsToUser.IGui mAskCredentialsToUserGui = null;
        static bool mSaveEmptyCredentials = true;
        static RecentCredentialsEnteredByTheUser mRecentCredentialsEnteredByTheUser =
            new RecentCredentialsEnteredByTheUser();

        /// <summary>
        /// Set by InitializeAskCredentialsUi to the managed id of the thread that registered the
        /// GUI.
        /// </summary>
        static int mGuiThreadId;

        static readonly ILog mLog = LogManager.GetLogger("CmProxy");

        /// <summary>
        /// Keeps timestamped answers per server. Add and TryObtainRecent lock the list, so threads
        /// that fail at the same time share it.
        /// </summary>
        class RecentCredentialsEnteredByTheUser
        {
            internal void Add(
                PlasticServer server,
                Credentials creds,
                bool userAskedToStoreProfile,
                string userName,
                string password,
                DateTime when)
            {
                lock(mCredentialsResponses)
                {
                    mCredentialsResponses.Add(new UiCredentialsResponse(
                        server, creds, userAskedToStoreProfile, userName, password, when));
                }
            }

            internal bool TryObtainRecent(
                PlasticServer server,
                DateTime now,
                out Credentials creds,
                out bool userAskedToStoreProfile,
                out string userName,
                out string password)
            {
                lock(mCredentialsResponses)
                {
                    // Expired entries are collected and removed after the loop, because removing
                    // from a List during foreach throws InvalidOperationException.
                    List<UiCredentialsResponse> toRemove = new List<UiCredentialsResponse>();
                    UiCredentialsResponse result = null;

                    foreach(UiCredentialsResponse response in mCredentialsResponses)
                    {
                        // An entry is pruned when older than two seconds and is then not
                        // returned. When several entries match, the last one added wins.
                        if ((now - response.When).TotalSeconds > 2)
                        {
                            toRemove.Add(response);
                            continue;
                        }

                        if (response.Server.EqualsTo(server))
                            result = response;
                    }

                    foreach(UiCredentialsResponse item in toRemove)
                    {
                        mCredentialsResponses.Remove(item);
                    }

                    if (result != null)
                    {
                        creds = result.Creds;;
                        userAskedToStoreProfile = result.UserAskedToStoreProfile;
                        userName = result.UserName;
                        password = result.Password;
                        return true;
                    }

                    creds = null;
                    userAskedToStoreProfile = false;
                    userName = null;
                    password = null;
                    return false;
                }
            }

            internal void Clear()
            {
                mCredentialsResponses.Clear();
            }

            List<UiCredentialsResponse> mCredentialsResponses =
                new List<UiCredentialsResponse>();

            /// <summary>
            /// One stored answer. Creds is null when the user cancelled, and When is the local time
            /// of the answer that the two-second expiry is measured from.
            /// </summary>
            class UiCredentialsResponse
            {
                internal readonly PlasticServer Server;
                internal readonly Credentials Creds;
                internal readonly bool UserAskedToStoreProfile;
                internal readonly string UserName;
                internal readonly string Password;
                internal readonly DateTime When;

                internal UiCredentialsResponse(
                    PlasticServer server,
                    Credentials creds,
                    bool userAskedToStoreProfile,
                    string userName,
                    string password,
                    DateTime when)
                {
                    Server = server;
                    Creds = creds;
                    UserAskedToStoreProfile = userAskedToStoreProfile;
                    UserName = userName;
                    Password = password;
                    When = when;
                }
            }
        }
    }
}
