/*
 * Turns a cloud organization into the host and port of the server for its region. Lookups go first
 * to a region cache backed by a file. On a miss, the web API is tried with each candidate user and
 * password, gathered from the login dialog, the client configuration, cloud profiles and cached
 * tokens; as a last resort the user is asked. Each successful answer is added to the cache and
 * saved to the region file. A prompt also saves a profile and can return new credentials.
 * SetCredsToSolveCloudOrg and CleanCredsToSolveCloudOrg bracket a connection check so that its
 * credentials are tried first.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.SEIDInfo;
using Codice.LogWrapper;
using PlasticPipe;
using PlasticPipe.Client;
using static PlasticPipe.PlasticProtocol.Client.ClientTransport;

namespace Codice.Client.Common.Connection
{
    public class ResolveCloudServer : IResolveCloudServer
    {
        public interface IWebApi
        {
            bool TryGetRegionForCloudServer(
                string user, string passwd,
                PlasticServer cloudServer,
                out CloudOrganizationRegion region);
        }

        /// <summary>
        /// When null, only cached regions resolve, and every cache miss fails without asking
        /// anyone.
        /// </summary>
        IWebApi mWebApi = null;

        public ResolveCloudServer(
            string regionConfFile,
            ClientConfig clientConfig,
            ProfileManager profileManager,
            BuildPlasticServer buildPlasticServer,
            IWebApi webApi,
            GetCredentials.IAuthTokenCache authTokenCache,
            GetCredentials.IGetCredentials getCredentials)
        {
            mRegionConfFile = regionConfFile;
            mClientConfig = clientConfig;
            mProfileManager = profileManager;
            mBuildPlasticServer = buildPlasticServer;
            mAuthTokenCache = authTokenCache;
            mGetCredentials = getCredentials;
            // The cache is loaded from the region file once, here; later additions and removals go
            // through the cache and are written back to the same file.
            mCache = new CloudOrganizationRegionList(
                CloudOrganizationRegionList.Store.FromFile(mRegionConfFile));

            mWebApi = webApi;
        }

        /// <summary>
        /// These credentials stay at the head of the candidate list until CleanCredsToSolveCloudOrg
        /// clears them.
        /// </summary>
        public void SetCredsToSolveCloudOrg(string user, string password)
        {
            mUserPasswordToCheckDuringCheckConnection = 
                new UserPassword(user, password);
        }

        public void CleanCredsToSolveCloudOrg()
        {
            mUserPasswordToCheckDuringCheckConnection = null;
        }
        
        bool IResolveCloudServer.TryResolve(
            PlasticServer server, out string host, out int port, out Credentials creds, out string error)
        {
            creds = null;

            CloudOrganizationRegion region;
            // On failure host is empty and port is -1, and error carries the region's error
            // message when the web API returned one, otherwise it is empty.
            if (!TryGetOrganizationRegion(server, out creds, out region))
            {
                host = string.Empty;
                port = -1;
                error = string.Empty;

                if (region != null && region.Error != null)
                    error = region.Error.Message;

                return false;
            }

            // The region's Server string is parsed like any server address to get the host and
            // port.
            FromServerString(mBuildPlasticServer, region.Server, out host, out port);
            error = string.Empty;
            return true;
        }

        void IResolveCloudServer.OrganizationMigratedToNewLocation(PlasticServer plasticServer)
        {
            // Drops the organization's cached region, so the next TryResolve goes to the web API
            // again.
            mCache.RemoveFromCacheAndSaveToFile(mRegionConfFile, plasticServer);
        }

        public bool TryGetOrganizationRegion(
            PlasticServer server, 
            out Credentials newCreds,
            out CloudOrganizationRegion region)
        {
            newCreds = null;
            // A cached entry with an empty WebServer is not used and is resolved again through the
            // web API.
            if (mCache.TryResolveFromCache(server, out region) &&
                !string.IsNullOrEmpty(region.WebServer))
                return true;

            if (mWebApi == null)
                return false;

            List<UserPassword> userPasswordList = 
                GetUserPasswordFromProfiles(
                    server, mClientConfig, mProfileManager, mBuildPlasticServer, mAuthTokenCache, mUserPasswordToCheckDuringCheckConnection);

            // Candidates are tried in list order and the first one the API accepts wins; failures,
            // thrown exceptions included, move on to the next, and on a miss region holds the last
            // attempt's value.
            foreach (UserPassword userPassword in userPasswordList)
            {
                if (!GetRegionFromApi(
                        mWebApi, userPassword.User, userPassword.Password, server, out region))
                    continue;

                mCache.AddToCacheAndSaveToFile(mRegionConfFile, region);
                return true;
            }

            /*
             * Ask password to user
             */
            if (!PlasticMethodExceptionHandling.IsCredentialsHandlerInitialized())
                return false;

            bool storeCredentials;
            string user;
            string password;

            // The prompt is offered in SSO mode; the typed user and password come back separately,
            // and the web API is called with those rather than with askedCreds.
            Credentials askedCreds = 
                PlasticMethodExceptionHandling.AskUserForCredentials(
                    server, SEIDWorkingMode.SSOWorkingMode,
                    AskCredentialsToUser.Reason.ResolveCloudRegion,
                    mGetCredentials,
                    out storeCredentials, out user, out password);

            if (askedCreds == null)
                return false;

            bool result = GetRegionFromApi(mWebApi, user, password, server, out region);
            if (!result)
            {
                region = null;
                return result;
            }

            mCache.AddToCacheAndSaveToFile(mRegionConfFile, region);

            string securityConfig;
            // For LDAP the profile stores a security config built from both user and password;
            // other modes store only the user name.
            if (askedCreds.Mode == SEIDWorkingMode.LDAPWorkingMode)
            {
                securityConfig = UserInfo.GetSecurityConfigStr(askedCreds.Mode, user, password);
            }
            else
            {
                securityConfig = user;
            }

            ServerProfile profile = 
                ProfileManager.CreateProfile(server.OriginalUrl, askedCreds.Mode, securityConfig);

            // storeCredentials, chosen at the prompt, decides between a saved profile and a
            // temporary one.
            if (storeCredentials)
                mProfileManager.AddOrEditProfileByServer(profile);
            else
                mProfileManager.SaveTemporaryProfile(profile);

            // In SSO mode the asked credentials are cached as a token for the server and returned.
            // Other modes rebuild credentials from the new profile, and they stay null when there
            // is no credentials source.
            if (askedCreds.Mode == SEIDWorkingMode.SSOWorkingMode)
            {
                mAuthTokenCache.SetToken(
                    server.OriginalUrl, user, askedCreds.User.Password, askedCreds.User.Data);
                newCreds = askedCreds;
            }
            else
            {
                if (mGetCredentials != null)
                    newCreds = mGetCredentials.FromProfile(profile);
            }

            return result;
        }

        /// <summary>
        /// Any exception from the web API, such as a network failure, is logged and turned into
        /// false with a null region, so callers only ever see true or false.
        /// </summary>
        static bool GetRegionFromApi(
            IWebApi webApi, 
            string user, string password, PlasticServer server, 
            out CloudOrganizationRegion region)
        {
            try
            {
                if (!webApi.TryGetRegionForCloudServer(user, password, server, out region))
                    return false;

                return true;
            }
            catch (Exception e)
            {
                mLog.ErrorFormat(
                    "Error invoking web api to resolve the region of Cloud Server {0}. {1}",
                    server.OriginalUrl, e.Message);
                mLog.Debug(e.StackTrace);
                region = null;
                return false;
            }
        }

        /// <summary>
        /// Builds the candidates in priority order: the check-connection credentials, the workspace
        /// server's configuration, every cloud profile, then every cached cloud token. The same
        /// user may appear more than once and is then tried again.
        /// </summary>
        static List<UserPassword> GetUserPasswordFromProfiles(
            PlasticServer serverToResolve,
            ClientConfig clientConfig,
            ProfileManager profileManager,
            BuildPlasticServer buildPlasticServer,
            GetCredentials.IAuthTokenCache authTokenCache,
            UserPassword userPasswordToCheckDuringCheckConnection)
        {
            var result = new List<UserPassword>();

            // If the password was given by us during the check connection step, the first user/password to try
            // will be those entered by the user on the Login dialog
            if (userPasswordToCheckDuringCheckConnection != null)
            {
                result.Add(userPasswordToCheckDuringCheckConnection);
            }
            
            // Try the active server configured
            if (clientConfig != null && clientConfig.IsInitialized())
            {
                string workspaceServer = clientConfig.GetWorkspaceServer();
                if (!string.IsNullOrEmpty(workspaceServer))
                {
                    PlasticServer serverAux = buildPlasticServer.FromString(workspaceServer);
                    if (serverAux != null && (serverAux.IsCloud || serverAux.IsLocalOnly))
                    {
                        string server = workspaceServer;
                        // For a local-only workspace server, the token is looked up under the
                        // server being resolved rather than under the workspace server string.
                        if (serverAux.IsLocalOnly)
                            server = serverToResolve.OriginalUrl;

                        UserPassword foundUserPassword = FromSecurityConfig(
                            clientConfig.GetSEIDWorkingMode(),
                            server,
                            clientConfig.GetSecurityConfig(),
                            authTokenCache);

                        if (foundUserPassword != null)
                            result.Add(foundUserPassword);
                    }
                }
            }

            // Try the user profiles
            if (profileManager != null)
            {
                foreach (ServerProfile profile in profileManager.GetAllProfiles())
                {
                    PlasticServer server = buildPlasticServer.FromString(profile.Server);
                    // Profiles for servers that are not cloud servers are skipped.
                    if (!server.IsCloud) continue;

                    UserPassword foundUserPassword = FromSecurityConfig(
                        profile.GetSEIDWorkingMode(),
                        profile.Server,
                        profile.SecurityConfig,
                        authTokenCache);

                    if (foundUserPassword != null)
                        result.Add(foundUserPassword);
                }
            }

            // Try the tokens saved on the cache
            foreach (GetCredentials.UserAndToken userAndToken in
                     authTokenCache.GetTokensForCloudServers())
            {
                result.Add(new UserPassword(userAndToken.User, userAndToken.Token));
            }

            return result;
        }

        static UserPassword FromSecurityConfig(
            SEIDWorkingMode workingMode,
            string server,
            string securityConfig,
            GetCredentials.IAuthTokenCache authTokenCache)
        {
            // LDAP configs carry the user and password themselves. Other modes treat the security
            // config as the user name and need a cached token for that server, and return null
            // without one.
            if (workingMode == SEIDWorkingMode.LDAPWorkingMode)
            {
                LdapParameters ldapParams = LdapParameters.FromString(securityConfig);
                return new UserPassword(ldapParams.username, ldapParams.password);
            }

            string token;
            string oldToken;
            if (!authTokenCache.TryGetToken(server, securityConfig, out token, out oldToken))
                return null;

            return new UserPassword(securityConfig, token);
        }

        static void FromServerString(
            BuildPlasticServer buildPlasticServer,
            string serverString, out string host, out int port)
        {
            PlasticServer server = buildPlasticServer.FromString(serverString);
            host = server.Host;
            port = server.Port;
        }

        ClientConfig mClientConfig;
        ProfileManager mProfileManager;
        string mRegionConfFile;
        CloudOrganizationRegionList mCache;
        BuildPlasticServer mBuildPlasticServer;

        UserPassword mUserPasswordToCheckDuringCheckConnection;
        GetCredentials.IAuthTokenCache mAuthTokenCache;
        GetCredentials.IGetCredentials mGetCredentials;

        private static readonly ILog mLog = LogManager.GetLogger(
            "ResolveCloudServer");

        /// <summary>
        /// A plain user and password pair; for token-based candidates, Password holds the token.
        /// </summary>
        class UserPassword
        {
            internal UserPassword(string user, string password)
            {
                User = user;
                Password = password;
            }

            internal string User;
            internal string Password;
        }
    }
}
