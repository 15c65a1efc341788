/*
 * Decides whether the client must run its configuration step. NeedConfiguration loads the client
 * config data, then requires a working mode whose security string checks out plus a non-empty
 * workspace server. How the security string is checked depends on the mode: an LDAP string must
 * parse, and a user/password string must let the current user's data be fetched. If the edition
 * recorded at the last run differs from the installed one, NeedConfiguration blanks the security
 * config and the workspace server on the loaded object and reports that configuration is needed.
 */
using System;
using Codice.CM.Common;
using Codice.CM.SEIDInfo;

namespace Codice.Client.Common
{
    public class ConfigurationChecker
    {
        public static bool NeedConfiguration()
        {
            ClientConfigData confData = GetClientConfigData();
            // A null result from the loader counts as unconfigured.
            if (confData == null)
                return true;

            if(!CheckUsersConfiguration(confData) || String.IsNullOrEmpty(confData.WorkspaceServer))
                return true;

            if (IsEditionMismatch(
                confData.LastRunningEdition,
                InstalledEdition.Get()))
            {
                confData.SecurityConfig = string.Empty;
                confData.WorkspaceServer = string.Empty;
                return true;
            }
            return false;
        }

        public static ClientConfigData GetClientConfigData()
        {
            try
            {
                ClientConfig clConfig = ClientConfig.Get();
                return clConfig.GetClientConfigData();
            }
            catch
            {
                // Any exception while loading yields a fresh object instead, so NeedConfiguration
                // decides from its contents rather than failing.
                return new ClientConfigData();
            }
        }

        private static bool CheckUsersConfiguration(ClientConfigData confData)
        {
            if (confData.WorkingMode != null && confData.WorkingMode != string.Empty)
            {
                if (confData.WorkingMode == SEIDWorkingMode.LDAPWorkingMode.ToString())
                {
                    return CheckLDAPCSecurityConfigString(confData.SecurityConfig);
                }
                if (confData.WorkingMode == SEIDWorkingMode.UPWorkingMode.ToString())
                {
                    return CheckUPSecurityConfig(confData.SecurityConfig);
                }
                // Working modes other than LDAP and user/password pass without any check of the
                // security string.
                return true;
            }
            else return false;
        }

        private static bool CheckLDAPCSecurityConfigString(string configStr)
        {
            if (configStr == null || configStr == string.Empty)
            {
                return false;
            }

            try
            {
                // Only whether parsing throws matters; the parsed parameters are discarded.
                LdapParameters.FromString(configStr);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool CheckUPSecurityConfig(string configStr)
        {
            if (configStr == null || configStr == string.Empty)
            {
                return false;
            }

            try
            {
                UserPasswordServices userPass = new UserPasswordServices(configStr);
                // Success of the lookup validates the string; its result is ignored.
                userPass.GetCurrentUserSEIDData(false);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        static bool IsEditionMismatch(string previousRunningEdition, string currentRunningEdition)
        {
            // An empty recorded edition is never a mismatch; otherwise the comparison ignores
            // case, so "Pro" and "PRO" match.
            if (string.IsNullOrEmpty(previousRunningEdition))
                return false;

            return !previousRunningEdition.Equals(currentRunningEdition,
                StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
