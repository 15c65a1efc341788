/*
 * Turns stored client configuration, or a server profile, into a read-only Data record of working
 * mode, server, user, password and cache server. Build chooses how to read the security
 * configuration string based on the working mode. LDAP strings are parsed as LdapParameters, SSO
 * strings are taken as the user name, and user/password strings are resolved through
 * UserPasswordServices. Every other mode keeps only the server and the mode.
 */
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.SEIDInfo;

namespace PlasticGui.Configuration
{
    public static class ParseClientConfigData
    {
        /// <summary>
        /// The constructor is private, so instances come only from the factory methods, each of
        /// which fixes which fields stay empty strings.
        /// </summary>
        public class Data
        {
            public readonly SEIDWorkingMode WorkingMode;
            public readonly string Server;
            public readonly string User;
            public readonly string Password;
            public readonly string CacheServer;

            /// <summary>
            /// Uses NameWorkingMode with every string empty.
            /// </summary>
            public static Data CreateEmpty()
            {
                return new Data(
                    SEIDWorkingMode.NameWorkingMode,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty);
            }

            public static Data CreateFromServer(string server, string cacheServer)
            {
                return new Data(
                    SEIDWorkingMode.NameWorkingMode,
                    server,
                    string.Empty,
                    string.Empty,
                    cacheServer);
            }

            public static Data CreateFromServerAndWorkingMode(
                string server,
                SEIDWorkingMode mode,
                string cacheServer)
            {
                return new Data(
                    mode,
                    server,
                    string.Empty,
                    string.Empty,
                    cacheServer);
            }

            public static Data CreateFromServerAndSSOWorkingMode(
                string server, string user, string cacheServer)
            {
                return new Data(
                    SEIDWorkingMode.SSOWorkingMode, 
                    server,
                    user,
                    string.Empty,
                    cacheServer);
            }

            public static Data CreateFromServerAndOIDCWorkingMode(
                string server, string user, string cacheServer)
            {
                return new Data(
                    SEIDWorkingMode.OIDCWorkingMode, 
                    server,
                    user,
                    string.Empty,
                    cacheServer);
            }

            internal static Data Create(
                SEIDWorkingMode mode,
                string server, 
                string user, 
                string passwd, 
                string cacheServer)
            {
                return new Data(
                    mode, server, user, passwd, cacheServer);
            }

            /// <summary>
            /// Needs a non-empty server and user, plus a non-empty password when
            /// bIsPasswordRequired is true. For example, an SSO record with a server and a user but
            /// no password counts as configured only when no password is required.
            /// </summary>
            public bool Configured(bool bIsPasswordRequired)
            {
                bool bConfigured = !string.IsNullOrEmpty(Server) && !string.IsNullOrEmpty(User);

                if (!bIsPasswordRequired)
                    return bConfigured;

                return bConfigured && !string.IsNullOrEmpty(Password);
            }

            Data(
                SEIDWorkingMode mode,
                string server,
                string user,
                string passwd,
                string cacheServer)
            {
                WorkingMode = mode;
                Server = server;
                User = user;
                Password = passwd;
                CacheServer = cacheServer;
            }
        }

        public static Data FromData(ClientConfigData configData)
        {
            // No workspace server means nothing is configured, whatever the other fields hold.
            if (string.IsNullOrEmpty(configData.WorkspaceServer))
                return Data.CreateEmpty();

            // A server without a working mode gives NameWorkingMode with no user, while keeping
            // the cache server.
            if (string.IsNullOrEmpty(configData.WorkingMode))
                return Data.CreateFromServer(
                    configData.WorkspaceServer,
                    configData.CacheServer);

            return Build(
                configData.WorkspaceServer,
                configData.WorkingMode,
                configData.SecurityConfig,
                configData.CacheServer);
        }

        /// <summary>
        /// Profiles carry no cache server, so an empty one is passed.
        /// </summary>
        public static Data FromProfile(ServerProfile profile)
        {
            return Build(profile.Server, profile.WorkingMode,
                   profile.SecurityConfig, string.Empty);
        }

        static Data Build(
            string server,
            string workingMode,
            string securityConfig,
            string cacheServer)
        {
            SEIDWorkingMode mode = SEIDWorkingModeConverter.GetEnumWorkingMode(workingMode);

            // With no security string, only the server and the parsed mode are kept, whatever the
            // mode is.
            if (string.IsNullOrEmpty(securityConfig))
                return Data.CreateFromServerAndWorkingMode(
                    server, mode, cacheServer);

            if (mode == SEIDWorkingMode.LDAPWorkingMode)
            {
                LdapParameters ldap = LdapParameters.FromString(securityConfig);
                return Data.Create(
                    mode, server, ldap.username, ldap.password, cacheServer);
            }

            // For SSO, the whole security string is used as the user name, and the password stays
            // empty.
            if (mode == SEIDWorkingMode.SSOWorkingMode)
                return Data.CreateFromServerAndSSOWorkingMode(
                    server, securityConfig, cacheServer);

            // Any mode other than LDAP, SSO or UP reaches this line and drops the security string.
            if (mode != SEIDWorkingMode.UPWorkingMode)
                return Data.CreateFromServerAndWorkingMode(
                    server, mode, cacheServer);

            UserPasswordServices userPasswordServices =
                new UserPasswordServices(securityConfig);

            // For UP, the user and password come from the SEID data that UserPasswordServices
            // builds from the security string.
            SEID seidData = userPasswordServices.GetCurrentUserSEIDData(false);

            return Data.Create(mode,
                server, seidData.Data, seidData.Password, cacheServer);
        }
    }
}
