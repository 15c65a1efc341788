/*
 * Walks the user through client configuration at the console: language, server address with its
 * security working mode, credentials, an optional proxy, then a save. A separator is printed
 * between steps. The steps run in this order because credentials are requested for the server
 * chosen before them. Declining a retry, failing to save a token or failing to save the config
 * returns 1; success prints a confirmation and returns 0.
 */
using System;

using Codice.CM.Common;
using Codice.CM.ConfigureHelper;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using PlasticPipe;

namespace Codice.Client.BaseCommands
{
    public static class ConfigureClientInteractive
    {
        public static int Configure(
            ICmdNotifier notifier,
            IConsoleReader consoleReader,
            ConfigureClientArgs configureClientArgs,
            ClientConfigData clientConfigData)
        {
            notifier.NotifyMessage(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdConfigureHeader));

            clientConfigData.Language = ConfigureHelper.GetLanguage(consoleReader);

            WriteSeparator(notifier);

            // The suggestion is Invalid here, so the server prompt is shown without a hinted
            // default.
            PlasticServer suggestedServer = PlasticServer.Invalid;

            PlasticServer plasticServer;
            SEIDWorkingMode workingMode;
            if (!TryGetRepositoryServerFromCli.TryGet(notifier,
                suggestedServer, consoleReader, out plasticServer, out workingMode))
            {
                return 1;
            }

            WriteSeparator(notifier);

            string userName;
            string password;
            // A null result means the user declined to retry after a credentials error.
            Credentials credentials = GetCredentialsForServer(
                plasticServer, workingMode, consoleReader, out userName, out password);

            if (credentials == null)
                return 1;

            clientConfigData.WorkspaceServer = plasticServer.OriginalUrl;
            clientConfigData.WorkingMode = credentials.Mode.ToString();
            clientConfigData.SecurityConfig = UserInfo.GetSecurityConfigStr(
                credentials.Mode, credentials.User.Data, password);
            // The token is saved when the mode is SSO or OIDC, or when GetCredentials.IsToken
            // recognizes the value in the password slot as a token. It is keyed by the server URL
            // and the user name returned by the prompt.
            if (credentials.Mode == SEIDWorkingMode.SSOWorkingMode ||
                credentials.Mode == SEIDWorkingMode.OIDCWorkingMode ||
                GetCredentials.IsToken(credentials.User.Password))
            {
                try
                {
                    CmConnection.Get().SaveAccessToken(
                        plasticServer.OriginalUrl, userName, credentials.User.Password);
                }
                catch(Exception ex)
                {
                    notifier.NotifyError(string.Format("{0} {1}",
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Error),
                        ex.Message));
                    return 1;
                }
            }

            WriteSeparator(notifier);

            // Null when the user declines proxy setup.
            clientConfigData.CacheServer = GetCacheServer(consoleReader);

            WriteSeparator(notifier);

            try
            {
                ClientConfig.SafeGetToEnsureSave().Save(clientConfigData);
            }
            catch (Exception ex)
            {
                notifier.NotifyError(
                    string.Format("{0} {1}",
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Error),
                    ex.Message));
                return 1;
            }

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdConfigureSuccess));
            return 0;
        }

        /// <summary>
        /// Keeps asking until AskCredentialsToUser returns. Each CmException is printed to standard
        /// error and followed by a retry question that defaults to yes, and answering no returns
        /// null. Other exceptions are not caught. userName and password are set to null first so
        /// they have values even when null is returned.
        /// </summary>
        static Credentials GetCredentialsForServer(
            PlasticServer plasticServer, SEIDWorkingMode workingMode, IConsoleReader consoleReader,
            out string userName, out string password)
        {
            userName = null;
            password = null;

            while (true)
            {
                try
                {
                    bool bNeedsConfiguration;
                    return AskCredentialsToUser.GetCredentials(
                        PlasticMethodExceptionHandling.GetCredentialsHandler(),
                        plasticServer,
                        workingMode,
                        AskCredentialsToUser.Reason.ConnectToServer,
                        CmConnection.Get(),
                        out bNeedsConfiguration,
                        out userName, out password);
                }
                catch (CmException ce)
                {
                    Console.Error.WriteLine(ce.Message);
                    string retry = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdConfigureRetry);
                    if (!ConfigureHelper.GetYesOrNoAnswer(retry, true, consoleReader))
                        return null;
                }
            }
        }

        static void WriteSeparator(ICmdNotifier notifier)
        {
            notifier.NotifyMessage("\n------------\n");
        }

        /// <summary>
        /// The proxy question defaults to no. When it is accepted, address and port are read
        /// separately and joined as "address:port", so "proxy" and "8085" give "proxy:8085".
        /// </summary>
        static string GetCacheServer(IConsoleReader consoleReader)
        {
            bool bConfigureProxy =
                ConfigureHelper.GetYesOrNoAnswer(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdConfigureProxyParams),
                    false, consoleReader);

            if (!bConfigureProxy)
                return null;

            string address = ConfigureHelper.GetValue(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdConfigureProxyParamsAddress),
                    false, false, consoleReader);

            string port = ConfigureHelper.GetValue(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdConfigureProxyParamsPort),
                    false, false, consoleReader);

            return address + ":" + port;
        }
    }
}
