/*
 * Checks the server, proxy, user name and password typed in configuration dialogs. Each check
 * reports one localized message through ShowError and returns false when it fails. IsValidInput
 * chains the server, user and password checks, so only the first failing check shows an error.
 * Whether a password is needed depends on the working mode.
 */
using System;

using Codice.CM.Common;
using CmConnection = Codice.Client.Common.CmConnection;

namespace PlasticGui.Configuration
{
    public static class ValidateServerAndCreds
    {
        public static bool ValidateServer(
            string server,
            Action<string> ShowError)
        {
            // An empty value and a malformed value get different messages. Format is judged by
            // CmConnection.IsValidServer.
            if (string.IsNullOrEmpty(server))
            {
                ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.EnterServer));
                return false;
            }

            if (!CmConnection.Get().IsValidServer(server))
            {
                ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.EnterServerFormat));
                return false;
            }

            return true;
        }

        public static bool ValidateProxy(
            string proxy,
            Action<string> ShowError)
        {
            if (string.IsNullOrEmpty(proxy))
            {
                ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.EnterProxy));
                return false;
            }

            if (!CmConnection.Get().IsValidServer(proxy))
            {
                ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.EnterProxyFormat));
                return false;
            }

            return true;
        }

        public static bool IsValidInput(
            string server, 
            string userName,
            SEIDWorkingMode workingMode,
            string password,
            Action<string> ShowError)
        {
            // && stops at the first false, so a bad server hides any user or password problem.
            return ValidateServer(server, ShowError) &&
                ValidateUserName(workingMode, userName, ShowError) &&
                ValidatePassword(workingMode, password, ShowError);
        }

        public static bool ValidateUserName(
            SEIDWorkingMode workingMode,
            string userName,
            Action<string> ShowError)
        {
            if (!string.IsNullOrEmpty(userName))
                return true;

            // In SSO mode an empty user gets a prompt to sign in with SSO, not the generic "enter
            // user name" message.
            if (workingMode == SEIDWorkingMode.SSOWorkingMode)
            {
                ShowError(PlasticLocalization.GetString(PlasticLocalization.Name.SignInWithSSO));
                return false;
            }

            ShowError(PlasticLocalization.GetString(PlasticLocalization.Name.EnterUserName));
            return false;
        }

        public static bool ValidatePassword(
            SEIDWorkingMode workingMode,
            string password,
            Action<string> ShowError)
        {
            // A password is demanded only in LDAP or UP mode; in every other mode an empty
            // password passes.
            if (!IsPasswordRequired(workingMode) || !string.IsNullOrEmpty(password))
                return true;

            ShowError(PlasticLocalization.GetString(PlasticLocalization.Name.EnterPassword));
            return false;
        }

        public static bool IsPasswordRequired(SEIDWorkingMode workingMode)
        {
            return
                workingMode == SEIDWorkingMode.LDAPWorkingMode ||
                workingMode == SEIDWorkingMode.UPWorkingMode;
        }
    }
}
