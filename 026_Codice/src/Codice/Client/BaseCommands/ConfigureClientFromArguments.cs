/*
 * Configures the client from command line values without prompting. Values are validated in a
 * fixed order: language, working mode, the credentials that mode needs, then the server. The first
 * failure yields a localized message and exit code 1, and ClientConfigData is filled in only when
 * every check passes. The data is then saved through ClientConfig and, for SSO or OIDC modes with
 * a token, the token is stored through CmConnection. The nested Check class holds the validators,
 * each reporting through an out error message.
 */
using System.Collections.Generic;
using System;

using Codice.CM.Common;
using Codice.CM.ConfigureHelper;
using Codice.Client.Common;
using Codice.Client.Commands;
using PlasticPipe;

namespace Codice.Client.BaseCommands
{
    public static class ConfigureClientFromArguments
    {
        /// <summary>
        /// Returns 0 on success and 1 on any validation or save failure, after notifying the error.
        /// </summary>
        public static int Configure(
            ICmdNotifier notifier, 
            ConfigureClientArgs configureClientArgs,
            ClientConfigData clientConfigData)
        {
            string errorMessage;
            if (!TryConfigureClientConfigDataFromArgs(configureClientArgs, clientConfigData, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            try
            {
                // The config is saved before the token. If saving the token throws, the new config
                // stays written while the command still returns 1.
                ClientConfig.SafeGetToEnsureSave().Save(clientConfigData);
                SaveAccessTokenIfNecessary(
                    clientConfigData.WorkingMode,
                    clientConfigData.WorkspaceServer,
                    clientConfigData.SecurityConfig,
                    configureClientArgs.Token);
            }
            catch (Exception ex)
            {
                notifier.NotifyError(
                    string.Format("{0} {1}",
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Error),
                    ex.Message));
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// clientConfigData is left untouched unless every check passes, because all assignments
        /// come after the last check. Any unexpected exception, such as one raised while building
        /// the server, is caught and replaced by the generic error-reading-parameters message.
        /// </summary>
        static bool TryConfigureClientConfigDataFromArgs(
            ConfigureClientArgs args, ClientConfigData clientConfigData, out string errorMessage)
        {
            try
            {
                if (!Check.LanguageParameterPresentAndValid(args.Language, out errorMessage))
                {
                    return false;
                }

                SEIDWorkingMode seidWorkingMode;
                if (!Check.WorkingModeParameterPresentAndValid(
                    args.WorkingMode, out seidWorkingMode, out errorMessage))
                {
                    return false;
                }

                // UP and LDAP modes need a user and a password, and SSO and OIDC need a user and a
                // token. Any other mode skips both checks.
                if (Check.RequiresUserAndPassword(seidWorkingMode) &&
                    !Check.UserAndPasswordParametersPresent(args.User, args.Password, out errorMessage))
                {
                    return false;
                }

                if (Check.RequiresUserAndToken(seidWorkingMode) &&
                    !Check.UserAndTokenParametersPresent(args.User, args.Token, out errorMessage))
                {
                    return false;
                }

                PlasticServer plasticServer;
                if (!Check.ServerParameterPresentAndValid(
                    args.Server, args.Port, out plasticServer, out errorMessage))
                {
                    return false;
                }

                clientConfigData.Language = args.Language;
                clientConfigData.WorkingMode = seidWorkingMode.ToString();
                // The security string is built from the mode, user and password. For token modes
                // the password was never checked and may be null; the token is kept apart for
                // SaveAccessTokenIfNecessary.
                clientConfigData.SecurityConfig = UserInfo.GetSecurityConfigStr(seidWorkingMode, args.User, args.Password);
                clientConfigData.WorkspaceServer = plasticServer.OriginalUrl;

                return true;
            }
            catch
            {
                errorMessage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdConfigureErrorReadingParameters);
                return false;
            }
        }

        static void SaveAccessTokenIfNecessary(
            string workingMode, string workspaceServer, string securityConfig, string token)
        {
            // The mode is compared as its enum name string, matching how WorkingMode was stored
            // with ToString. Any other mode, or a missing token, saves nothing.
            if (workingMode != SEIDWorkingMode.SSOWorkingMode.ToString() &&
                workingMode != SEIDWorkingMode.OIDCWorkingMode.ToString())
                return;

            if (string.IsNullOrEmpty(token))
                return;

            CmConnection.Get().SaveAccessToken(workspaceServer, securityConfig, token);
        }

        /// <summary>
        /// Validators used by TryConfigureClientConfigDataFromArgs. Each returns false with a
        /// localized errorMessage when its check fails.
        /// </summary>
        static class Check
        {
            internal static bool LanguageParameterPresentAndValid(string language, out string errorMessage)
            {
                if (!ParameterPresent("language", language, out errorMessage))
                    return false;

                List<string> languages = Localization.GetAvailableCultures();
                foreach(string availableLanguage in languages)
                {
                    // Matching is case-insensitive against the culture id of each available
                    // culture, so "EN" matches an id of "en".
                    if (Localization.GetCultureId(availableLanguage).ToLower().Equals(language.ToLower()))
                        return true;
                }

                errorMessage = ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.InvalidLanguage,
                    language);
                return false;
            }

            internal static bool WorkingModeParameterPresentAndValid(
                string workingMode, out SEIDWorkingMode cleanWorkingMode, out string errorMessage)
            { 
                // Preassigned so the out value is defined even when the parameter is missing.
                cleanWorkingMode = SEIDWorkingMode.ManualWorkingMode;

                if (!ParameterPresent("workingmode", workingMode, out errorMessage))
                    return false;

                if (TryParse(workingMode, out cleanWorkingMode))
                    return true;

                errorMessage = ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.InvalidWorkingModeConf,
                    workingMode);
                return false;
            }

            internal static bool ServerParameterPresentAndValid(
                string server, string port, out PlasticServer plasticServer, out string errorMessage)
            {
                // plasticServer stays Invalid on every false return.
                plasticServer = PlasticServer.Invalid;
                if (!ParameterPresent("server", server, out errorMessage))
                    return false;

                BuildPlasticServer builder = CmConnection.Get().GetBuildPlasticServer();

                plasticServer = builder.FromString(server);
                // When the server text alone does not parse, the port becomes required and is
                // appended: server "myhost" with port "8087" is retried as "myhost:8087". A port
                // passed alongside a server that already parses is ignored.
                if (plasticServer == PlasticServer.Invalid)
                {
                    // try to guess it by adding the port
                    if (!ParameterPresent("port", port, out errorMessage))
                        return false;
                    plasticServer = builder.FromString(server + ":" + port);
                }

                if (plasticServer != PlasticServer.Invalid)
                    return true;

                errorMessage = ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.InvalidValue);
                return false;
            }

            internal static bool RequiresUserAndPassword(SEIDWorkingMode seidWorkingMode)
            {
                return seidWorkingMode == SEIDWorkingMode.UPWorkingMode
                    || seidWorkingMode == SEIDWorkingMode.LDAPWorkingMode;
            }

            internal static bool RequiresUserAndToken(SEIDWorkingMode seidWorkingMode)
            {
                return seidWorkingMode == SEIDWorkingMode.SSOWorkingMode
                    || seidWorkingMode == SEIDWorkingMode.OIDCWorkingMode;
            }

            internal static bool UserAndPasswordParametersPresent(string user, string password, out string errorMessage)
            {
                if (!ParameterPresent("user", user, out errorMessage))
                    return false;

                if (!ParameterPresent("password", password, out errorMessage))
                    return false;

                return true;
            }

            internal static bool UserAndTokenParametersPresent(string user, string token, out string errorMessage)
            {
                if (!ParameterPresent("user", user, out errorMessage))
                    return false;

                if (!ParameterPresent("token", token, out errorMessage))
                    return false;

                return true;
            }

            /// <summary>
            /// Null and empty both count as absent. The error names the parameter, for example
            /// "token".
            /// </summary>
            static bool ParameterPresent(string parameterName, string parameterValue, out string errorMessage)
            {
                if (!string.IsNullOrEmpty(parameterValue))
                {
                    errorMessage = string.Empty;
                    return true;
                }

                errorMessage = ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.ParameterNotPresent,
                    parameterName);
                return false;
            }

            /// <summary>
            /// Enum.Parse is case-sensitive here and also accepts numeric strings, so
            /// "UPWorkingMode" parses while "upworkingmode" fails. On failure, result falls back to
            /// ManualWorkingMode and false is returned.
            /// </summary>
            static bool TryParse(string workingMode, out SEIDWorkingMode result)
            {
                try
                {
                    result = (SEIDWorkingMode)Enum.Parse(typeof(SEIDWorkingMode), workingMode);
                    return true;
                }
                catch
                {
                    result = SEIDWorkingMode.ManualWorkingMode;
                    return false;
                }
            }
        }
    }
}
