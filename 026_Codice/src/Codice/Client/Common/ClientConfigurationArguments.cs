/*
 * Applies command-line style overrides to the process-wide client configuration in a fixed order.
 * An explicit config file comes first, then authentication, then token and cloud-region files,
 * then forced workspace and cache servers, and last a saved access token. CheckParameters
 * validates authentication values against the working mode and returns a CheckParametersResponse
 * holding either the resolved mode or a localized error. If anything was applied, UserInfo is
 * reset. TryProcess returns false when any step left an error message, and a later error replaces
 * an earlier one.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.Utils;
using Codice.Client.Common;
using PlasticPipe;

namespace Codice.Client.Common
{
    public static class ClientConfigurationArguments
    {
        public static bool TryProcess(
            string clientConf,
            string workingMode,
            string user,
            string password,
            string token,
            string server,
            string cacheServer,
            string tokens,
            string cloudRegions,
            out string errorMessage)
        {
            // Records whether any argument changed global state; that decides the UserInfo.Reset
            // at the end.
            bool wasProcessed = false;
            errorMessage = string.Empty;

            if (!string.IsNullOrEmpty(clientConf))
            {
                // Runs first so every later step works on the configuration loaded from this file.
                ClientConfig.Init(clientConf);
                wasProcessed = true;
            }

            bool isManualAuthEnabled = IsManualAuthEnabled(workingMode, user, password, token);
            if (isManualAuthEnabled)
            {
                wasProcessed = true;

                // Without a loaded configuration, an empty one is created so SetAuthData has
                // something to write to.
                if (!ClientConfig.IsConfigured())
                    ClientConfig.InitFromEmpty();

                CheckParametersResponse checkParametersResponse = CheckParameters(workingMode, user, password, token);
                if (checkParametersResponse.Success)
                    ClientConfig.Get().SetAuthData(
                        checkParametersResponse.WorkingMode.ToString(),
                        UserInfo.GetSecurityConfigStr(checkParametersResponse.WorkingMode, user, password));
                else
                {
                    errorMessage = checkParametersResponse.ErrorMessage;
                }
            }

            if (!string.IsNullOrEmpty(tokens) || !string.IsNullOrEmpty(cloudRegions))
            {
                // When only one of the two paths is given, the other falls back to its default
                // file from ConfigFileLocation.
                string tokensFile = string.IsNullOrEmpty(tokens) ? 
                    ConfigFileLocation.GetConfigFilePath("tokens.conf") : 
                    tokens;

                string cloudRegionsFile = string.IsNullOrEmpty(cloudRegions) ? 
                    ConfigFileLocation.GetConfigFilePath("cloudregions.conf") : 
                    cloudRegions;

                try
                {
                    // A failure here is recorded in errorMessage, but CmConnection is still
                    // initialized with these paths.
                    Directory.CreateDirectory(Path.GetDirectoryName(tokensFile));
                    Directory.CreateDirectory(Path.GetDirectoryName(cloudRegionsFile));
                }
                catch (Exception ex)
                {
                    errorMessage = string.Concat("Failed when creating a directory: ", ex.Message);
                }

                CmConnection.InitializeWithConfigFiles(tokensFile, cloudRegionsFile);
                wasProcessed = true;
            }

            if (!string.IsNullOrEmpty(server))
            {
                ClientConfig.Get().SetForcedWorkspaceServer(server);
                wasProcessed = true;
            }
            if (!string.IsNullOrEmpty(cacheServer))
            {
                ClientConfig.Get().SetForcedCacheServer(cacheServer);
                wasProcessed = true;
            }

            // Comes after SetForcedWorkspaceServer, so the token is saved for the forced server
            // when one was given.
            if (isManualAuthEnabled && !string.IsNullOrEmpty(token))
            {
                CmConnection.Get().SaveAccessToken(
                    ClientConfig.Get().GetWorkspaceServer(),
                    user,
                    token);
            }

            if (wasProcessed)
                UserInfo.Reset();

            return string.IsNullOrEmpty(errorMessage);
        }

        static bool IsManualAuthEnabled(
            string workingMode,
            string user,
            string password,
            string token)
        {
            // True when any of working mode, user or password is set, or a token is set. For
            // example, a token alone gives true, and all four empty gives false.
            return !(string.IsNullOrEmpty(workingMode)
                && string.IsNullOrEmpty(user)
                && string.IsNullOrEmpty(password))
                || !string.IsNullOrEmpty(token);
        }

        static CheckParametersResponse CheckParameters(
            string workingMode,
            string user,
            string password,
            string token)
        {
            SEIDWorkingMode seidWorkingMode;

            if (!TryParseWorkingMode(workingMode, out seidWorkingMode))
            {
                return CheckParametersResponse.BuildError(ClientCommonLocalization.Name.INVALID_WORKING_MODE, workingMode);
            }

            // Manual and Tube modes are refused outright. LDAP and UP need user and password, SSO
            // and OIDC need user and token, and any other mode passes with no credential check.
            switch (seidWorkingMode)
            {
                case SEIDWorkingMode.ManualWorkingMode:
                case SEIDWorkingMode.TubeWorkingMode:
                    return CheckParametersResponse.BuildError(ClientCommonLocalization.Name.WORKING_MODE_NOT_ALLOWED, seidWorkingMode);
                case SEIDWorkingMode.LDAPWorkingMode:
                case SEIDWorkingMode.UPWorkingMode:
                    {
                        if (string.IsNullOrEmpty(user)
                            || string.IsNullOrEmpty(password))
                        {
                            return CheckParametersResponse.BuildError(ClientCommonLocalization.Name.UNSATISFIED_CREDENTIALS_FOR_WORKING_MODE, seidWorkingMode);
                        }
                        break;
                    }
                case SEIDWorkingMode.SSOWorkingMode:
                case SEIDWorkingMode.OIDCWorkingMode:
                    {
                        if (string.IsNullOrEmpty(user)
                            || string.IsNullOrEmpty(token))
                        {
                            return CheckParametersResponse.BuildError(ClientCommonLocalization.Name.UNSATISFIED_TOKEN_FOR_WORKING_MODE, seidWorkingMode);
                        }
                        break;
                    }
                default:
                    break;
            }

            return CheckParametersResponse.BuildSuccess(seidWorkingMode);
        }

        static bool TryParseWorkingMode(string workingMode, out SEIDWorkingMode result)
        {
            if (string.IsNullOrEmpty(workingMode))
            {
                // An omitted mode resolves to the one already configured, so credentials given
                // without a mode are checked against that mode.
                result = ClientConfig.Get().GetSEIDWorkingMode();
                return true;
            }

            try
            {
                // Case-insensitive name match. On failure, NameWorkingMode is only a placeholder,
                // since the caller looks at the false result.
                result = (SEIDWorkingMode)Enum.Parse(typeof(SEIDWorkingMode), workingMode, true);
                return true;
            }
            catch
            {
                result = SEIDWorkingMode.NameWorkingMode;
                return false;
            }
        }

        /// <summary>
        /// Immutable result of CheckParameters. Errors always carry NameWorkingMode, so WorkingMode
        /// is meaningful only when Success is true.
        /// </summary>
        struct CheckParametersResponse
        {
            internal static CheckParametersResponse BuildSuccess(SEIDWorkingMode workingMode)
            {
                return new CheckParametersResponse(workingMode, true, string.Empty);
            }

            internal static CheckParametersResponse BuildError(
                 ClientCommonLocalization.Name message,
                 params object[] args)
            {
                return new CheckParametersResponse(
                    SEIDWorkingMode.NameWorkingMode,
                    false,
                    ClientCommonLocalization.GetString(message, args));
            }

            CheckParametersResponse(
                SEIDWorkingMode workingMode,
                bool success,
                string errorMessage)
            {
                WorkingMode = workingMode;
                Success = success;
                ErrorMessage = errorMessage;
            }

            internal readonly SEIDWorkingMode WorkingMode;
            internal readonly bool Success;
            internal readonly string ErrorMessage;
        }
    }
}
