/*
 * Picks which IGetCredentials call builds a server's credentials and keeps token credentials in an
 * IAuthTokenCache. Get looks for a server profile first and hands it to GetFromProfile. Without a
 * profile it uses the client login info. Both paths send non-token working modes straight to the
 * builder. Token modes look in the cache first, keyed by the server's OriginalUrl and a user taken
 * from the security config. On a miss they build the credentials and store the password back, but
 * only when it carries the token prefix.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.SEIDInfo;
using PlasticPipe;

namespace Codice.Client.Common.Connection
{
    /// <summary>
    /// Finds the credentials to talk to a server: the server's profile first, then the login
    /// config of the client. Token working modes (LDAP, SSO, OIDC) take the token cached for the
    /// server and user before asking the server for a new one.
    /// </summary>
    public static class GetCredentials
    {
        /// <summary>
        /// Builds the actual credentials; this class only chooses which member to call and when to
        /// cache.
        /// </summary>
        public interface IGetCredentials
        {
            Credentials FromProfile(ServerProfile profile);
            Credentials ForAlias(PlasticServer alias, Credentials originalCredentials);
            Credentials FromDefaultConfig();
            Credentials RenewFromToken(string serverToAuth, SEID seid, SEIDWorkingMode mode);
            Credentials FromUpServer(PlasticServer server, string user, string password);
            Credentials FromLdapServer(PlasticServer server, string user, string password);
            Credentials FromNotUserPasswordMode(
                PlasticServer server, SEIDWorkingMode serverWorkingMode);
        }

        /// <summary>
        /// Keyed by server URL and user name; Get and GetFromProfile only call TryGetToken and
        /// SetToken.
        /// </summary>
        public interface IAuthTokenCache
        {
            bool TryGetToken(string server, string user, out string token, out string seidData);
            void SetToken(string server, string user, string token, string seidData);
            void InvalidateToken(string server, string seidData);
            bool TryFindTokensForCloudServerByUser(string user, out List<string> tokens);
            List<UserAndToken> GetTokensForCloudServers();
        }

        public class UserAndToken
        {
            public readonly string User;
            public readonly string Token;

            public UserAndToken(string user, string token)
            {
                User = user;
                Token = token;
            }
        }

        /// <summary>
        /// The login settings of client.conf: the default server, its working mode and its
        /// security config. Empty when the client config is not initialized.
        /// </summary>
        public class ClientConfLoginInfo
        {
            public readonly string DefaultServer;
            public readonly SEIDWorkingMode WorkingMode;
            public readonly string SecurityConfig;

            public static ClientConfLoginInfo Create(
                string defaultServer, SEIDWorkingMode workingMode, string securityConfig)
            {
                return new ClientConfLoginInfo(defaultServer, workingMode, securityConfig);
            }

            public static ClientConfLoginInfo Empty()
            {
                // The null server makes IsEmpty true, so Get goes to FromDefaultConfig without
                // touching the cache.
                return new ClientConfLoginInfo(null, SEIDWorkingMode.NameWorkingMode, null);
            }

            public bool IsEmpty()
            {
                return string.IsNullOrEmpty(DefaultServer);
            }

            ClientConfLoginInfo(
                string defaultServer, SEIDWorkingMode workingMode, string securityConfig)
            {
                DefaultServer = defaultServer;
                WorkingMode = workingMode;
                SecurityConfig = securityConfig;
            }
        }

        /// <summary>
        /// Tokens are told from passwords by their prefix, which the server puts on every token
        /// it hands out.
        /// </summary>
        public static bool IsToken(string password)
        {
            // The comparison is ordinal and case-sensitive. For example, "TOKENab12" is a token,
            // while "tokenab12", null and "" are not.
            return !string.IsNullOrEmpty(password)
                && password.StartsWith(TOKEN_PREFIX, StringComparison.Ordinal);
        }

        public static Credentials Get(
            PlasticServer server,
            ClientConfLoginInfo loginInfo,
            IGetCredentials getCredentials,
            IAuthTokenCache authTokenCache,
            ProfileManager profileManager)
        {
            // A profile wins over the login info, even for the default server.
            ServerProfile profile = profileManager.GetProfileForServer(server.OriginalUrl);

            if (profile != null)
                return GetFromProfile(profile, server, getCredentials, authTokenCache);

            // Empty login info and non-token modes never read or write the token cache.
            if (loginInfo.IsEmpty())
                return getCredentials.FromDefaultConfig();

            if (!IsTokenMode(loginInfo.WorkingMode))
                return getCredentials.FromDefaultConfig();

            // A cached token is returned for any server, including ones that are not the default
            // server.
            Credentials cached = FromCachedToken(
                server, loginInfo.WorkingMode, loginInfo.SecurityConfig, authTokenCache);

            if (cached != null)
                return cached;

            // Only the default server of the login config takes its token-mode credentials.
            if (!server.OriginalUrl.Equals(
                    loginInfo.DefaultServer, StringComparison.OrdinalIgnoreCase))
                return null;

            // Reached only by the default server in a token mode after a cache miss.
            Credentials result = getCredentials.FromDefaultConfig();

            // Stores nothing unless the resulting password has the token prefix.
            CacheToken(server, loginInfo.WorkingMode, loginInfo.SecurityConfig,
                result, authTokenCache);

            return result;
        }

        public static Credentials GetFromProfile(
            ServerProfile profile,
            PlasticServer server,
            IGetCredentials getCredentials,
            IAuthTokenCache authTokenCache)
        {
            SEIDWorkingMode mode = profile.GetSEIDWorkingMode();

            // Here the working mode comes from the profile, not from client.conf.
            if (!IsTokenMode(mode))
                return getCredentials.FromProfile(profile);

            Credentials cached = FromCachedToken(
                server, mode, profile.SecurityConfig, authTokenCache);

            if (cached != null)
                return cached;

            // A cache miss asks the profile and then caches the result, just as Get does for the
            // default server.
            Credentials result = getCredentials.FromProfile(profile);

            CacheToken(server, mode, profile.SecurityConfig, result, authTokenCache);

            return result;
        }

        static Credentials FromCachedToken(
            PlasticServer server,
            SEIDWorkingMode mode,
            string securityConfig,
            IAuthTokenCache authTokenCache)
        {
            string token;
            string seidData;
            // The same server reached through a different OriginalUrl spelling, or with a
            // different user, misses the cache.
            if (!authTokenCache.TryGetToken(
                    server.OriginalUrl, GetUser(mode, securityConfig),
                    out token, out seidData))
                return null;

            // Rebuilds the credentials from the cached data and token. The working mode is the
            // caller's, since the cache does not store it.
            return new Credentials(new SEID(seidData, false, token), mode);
        }

        static void CacheToken(
            PlasticServer server,
            SEIDWorkingMode mode,
            string securityConfig,
            Credentials credentials,
            IAuthTokenCache authTokenCache)
        {
            // Null credentials or a null user leave the cache untouched.
            if (credentials == null || credentials.User == null)
                return;

            if (!IsToken(credentials.User.Password))
                return;

            // Password and Data are stored as token and seidData, which is the pair
            // FromCachedToken reads back into a SEID.
            authTokenCache.SetToken(
                server.OriginalUrl,
                GetUser(mode, securityConfig),
                credentials.User.Password,
                credentials.User.Data);
        }

        /// <summary>
        /// LDAP keeps user and password in its security config; in SSO and OIDC the security
        /// config is the user name itself.
        /// </summary>
        static string GetUser(SEIDWorkingMode mode, string securityConfig)
        {
            // The LDAP security config is parsed here, so a malformed string fails at this point
            // rather than returning null.
            if (mode == SEIDWorkingMode.LDAPWorkingMode)
                return LdapParameters.FromString(securityConfig).username;

            return securityConfig;
        }

        static bool IsTokenMode(SEIDWorkingMode mode)
        {
            // Exactly these three modes go through the token cache.
            return mode == SEIDWorkingMode.LDAPWorkingMode
                || mode == SEIDWorkingMode.SSOWorkingMode
                || mode == SEIDWorkingMode.OIDCWorkingMode;
        }

        /// <summary>
        /// Checked with ordinal comparison by IsToken.
        /// </summary>
        const string TOKEN_PREFIX = "TOKEN";
    }
}
