/*
 * Supplies user/password identities. Credentials come either from a "user:password" security
 * string, whose password part is decoded through the crypto services, or from a user and clear
 * password given directly. GetCurrentUserSEIDData turns them into a SEID and can replace the
 * password with its one-way cipher. GetSEIDFromName uses that SEID as call credentials for a
 * server lookup and restores the previous credentials afterwards.
 */
using System;

using Codice.Utils;
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class UserPasswordServices
    {
        public UserPasswordServices(string config)
        {
            mSecurityConfigData = config;
        }

        public UserPasswordServices(string user, string clearPasswd)
        {
            mSecurityConfigData = null;
            mUser = user;
            mClearPassword = clearPasswd;
        }

        /// <summary>
        /// Reads only the user part. A null config yields an empty string, while a malformed one
        /// throws.
        /// </summary>
        public static string GetUser(string config)
        {
            string user = string.Empty;
            string clearPasswd = null;

            if (config != null)
            {
                FillUserNameAndPasswordFromSecurityString(
                    config, out user, out clearPasswd);
            }

            return user;
        }

        public Codice.CM.Common.SEID GetCurrentUserSEIDData(bool bCipherPassword)
        {
            string user;
            string clearPasswd;

            // A config string takes precedence over the direct values; the directly given user is
            // checked for emptiness only when there is no config string.
            if (mSecurityConfigData != null)
            {
                FillUserNameAndPasswordFromSecurityString(
                    mSecurityConfigData, out user, out clearPasswd);
            }
            else
            {
                user = mUser;
                clearPasswd = mClearPassword;

                if ((user == null) || (user == string.Empty))
                {
                    throw new CmException("USER_PASS_PROVIDER_CONFIG_MISSING");
                }
            }

            // With ciphering, the SEID carries the one-way cipher, whose algorithm choice follows
            // the FIPS setting; otherwise it carries the decoded clear password.
            if (bCipherPassword)
                clearPasswd = CryptoServices.GetOneWayCipherPassword(clearPasswd,
                    ClientConfig.IsFIPSCompliant());

            return new Codice.CM.Common.SEID(user, false, clearPasswd);
        }

        static void FillUserNameAndPasswordFromSecurityString(
            string data, out string user, out string clearPasswd)
        {
            if (data == null)
            {
                throw new CmException("USER_PASS_PROVIDER_CONFIG_MISSING");
            }

            // Exactly one colon is allowed: "dev:abc" splits into two tokens, but a user or stored
            // password containing a colon gives three tokens and is rejected.
            string[] tokens = data.Split(":".ToCharArray());
            if (tokens.Length != 2)
            {
                throw new CmException("INVALID_UP_CONFIG_DATA");
            }

            user = tokens[0];
            clearPasswd = tokens[1];

            try
            {
                // The stored part is decoded rather than used as is; a decode failure is rethrown
                // as a plain exception with a localized corrupt-password message.
                clearPasswd = CryptoServices.GetClearPassword(clearPasswd);
            }
            catch (Exception ex)
            {
                throw new Exception(Codice.CM.Common.Localization.GetString(
                    "UP_PASSWORD_CORRUPT") + " " + Codice.CM.Common.Localization.GetCorrectExceptionMessage(
                        ex.Message));
            }
        }

        /// <summary>
        /// Uses the ciphered current user as credentials against the configured workspace server.
        /// Afterwards it restores whatever credentials were set before, or null if the call context
        /// was not initialized.
        /// </summary>
        public Codice.CM.Common.SEID GetSEIDFromName(string name, bool bIsGroup)
        {
            Credentials userCreds = new Credentials(
                GetCurrentUserSEIDData(true),
                SEIDWorkingMode.UPWorkingMode);

            Credentials prevCredentials = null;

            if (CmCallContext.Current.IsInitialized())
                prevCredentials = CmCallContext.Current.GetCredentials();

            try
            {
                CmCallContext.Current.SetCredentials(userCreds);

                Codice.CM.Interfaces.ISecurityHandler securityHandler =
                    CmConnection.Get().GetSecurityHandler(ClientConfig.Get().GetWorkspaceServer());

                return securityHandler.GetSEIDFromName(name, bIsGroup);
            }
            finally
            {
                CmCallContext.Current.SetCredentials(prevCredentials);
            }
        }

        private string mSecurityConfigData;
        private string mUser;
        private string mClearPassword;
    }
}
