/*
 * Reads and writes the credentials kept in the client configuration. GetFromClientConf reads the
 * security config string and the working mode. In LDAP mode the string is parsed into a user name
 * and password; in any other mode the whole string becomes the email and the password is empty.
 * Any failure gives an empty LDAP-mode record. SaveToClientConf and FillConfigData pass a Data
 * record to ConfigurationActions, with "local" as the server.
 */
using System;

using Codice;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.SEIDInfo;
using Codice.LogWrapper;

using PlasticGui.Configuration.TeamEdition;

namespace PlasticGui.Configuration.CloudEdition
{
    public static class CloudEditionCreds
    {
        /// <summary>
        /// Immutable record of one set of credentials; only the constructor sets its fields.
        /// </summary>
        public class Data
        {
            public readonly string Email;
            public readonly string Password;
            public readonly SEIDWorkingMode WorkingMode;

            public Data(string email, string password, SEIDWorkingMode mode)
            {
                Email = email;
                Password = password;
                WorkingMode = mode;
            }

            /// <summary>
            /// Fallback used when a read fails: empty email and password with LDAPWorkingMode, so
            /// callers still get a non-null record.
            /// </summary>
            internal static Data CreateEmpty()
            {
                return new Data(string.Empty, string.Empty, SEIDWorkingMode.LDAPWorkingMode);
            }
        }

        public static Data GetFromClientConf()
        {
            try
            {
                string securityConfig = GetSecurityConfig();
                SEIDWorkingMode mode = ClientConfig.Get().GetSEIDWorkingMode();

                // Only LDAP mode stores a user/password pair inside the security config. In other
                // modes the stored string is used as the email and the password is left empty.
                if (mode == SEIDWorkingMode.LDAPWorkingMode)
                {
                    LdapParameters ldapConfig =
                        LdapParameters.FromString(securityConfig);
                    return new Data(ldapConfig.username, ldapConfig.password, mode);
                }

                return new Data(securityConfig, string.Empty, mode);
            }
            catch (Exception ex)
            {
                // Any failure, including the one rethrown by GetSecurityConfig, is logged and
                // turned into an empty record instead of propagating.
                mLog.ErrorFormat("Can't get Cloud Edition configuration: {0}{1}",
                    ex.Message, ex.StackTrace);
                return Data.CreateEmpty();
            }
        }

        /// <summary>
        /// Exceptions from saving propagate to the caller; SaveCloudEditionCreds catches them and
        /// reports them.
        /// </summary>
        internal static void SaveToClientConf(Data config)
        {
            ConfigurationActions.SaveClientConfig(
                "local",
                config.WorkingMode,
                config.Email,
                config.Password);
        }

        public static void FillConfigData(
            CloudEditionCreds.Data cloudEditionConfig,
            ClientConfigData configData)
        {
            // A null record leaves configData untouched.
            if (cloudEditionConfig == null)
                return;

            ConfigurationActions.FillConfigData(
                "local",
                cloudEditionConfig.WorkingMode,
                cloudEditionConfig.Email,
                cloudEditionConfig.Password,
                string.Empty,
                configData);
        }

        /// <summary>
        /// Logs and rethrows, so the failure reaches the catch in GetFromClientConf and is logged
        /// there a second time, with the stack trace at error level.
        /// </summary>
        static string GetSecurityConfig()
        {
            try
            {
                string value = ClientConfig.Get().GetSecurityConfig();
                mLog.DebugFormat("Security config value retrieved");
                return value;
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "An error occurred while trying to retrieve user's security " +
                    "config value: {0}", ex.Message);
                mLog.DebugFormat(
                    "Stacktrace: {0}", ex.StackTrace);
                throw;
            }
        }

        static ILog mLog = LogManager.GetLogger("CloudEditionConfiguration");
    }
}
