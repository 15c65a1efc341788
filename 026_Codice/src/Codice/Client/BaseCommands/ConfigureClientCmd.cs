/*
 * Drives the configureclient command. It parses the options, loads the client configuration to
 * edit, prepares the tokens and cloud regions config files, and initializes CmConnection with
 * them. It then delegates to interactive or argument-based configuration. The connection is set up
 * before either path because both use CmConnection.Get() to validate servers and save tokens. A
 * directory that cannot be created stops the command with exit code 1.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class ConfigureClientCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CONFIGURECLIENT");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CONFIGURECLIENT");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CONFIGURECLIENT");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            ConfigureClientArgs configureClientArgs = ConfigureClientArgs.BuildFromCla(cla);
            // Loading the client config here also initializes ClientConfig for the given path,
            // falling back to client.conf when no path was passed.
            ClientConfigData clientConfigData = GetClientConfigDataFromPath.GetForConfiguration(
                configureClientArgs.ClientConfFilePath);

            string errorMessage;
            if (!TryInitializeCmConnectionWithConfigFiles(
                    configureClientArgs.TokensConfFilePath,
                    configureClientArgs.CloudRegionsConfFilePath,
                    out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            // With no connection option on the command line, the user is prompted through the
            // console reader. Otherwise the options given must be complete.
            if (configureClientArgs.IsInteractiveConfiguration)
                return ConfigureClientInteractive.Configure(
                    notifier, GetConsoleReader(), configureClientArgs, clientConfigData);

            return ConfigureClientFromArguments.Configure(
                notifier, configureClientArgs, clientConfigData);
        }

        /// <summary>
        /// Each path falls back to its named default file when not given. The parent directory of
        /// both files must exist before CmConnection is initialized, and the first failure returns
        /// false with its message.
        /// </summary>
        static bool TryInitializeCmConnectionWithConfigFiles(
            string tokensConfFilePath, string cloudRegionsConfFilePath, out string errorMessage)
        {
            tokensConfFilePath = ConfigFileLocation.GetConfigFilePathWithFallback(
                tokensConfFilePath, "tokens.conf");
            cloudRegionsConfFilePath = ConfigFileLocation.GetConfigFilePathWithFallback(
                cloudRegionsConfFilePath, "cloudregions.conf");

            if (!TryCreateParentDirectory(tokensConfFilePath, out errorMessage))
                return false;

            if (!TryCreateParentDirectory(cloudRegionsConfFilePath, out errorMessage))
                return false;

            CmConnection.InitializeWithConfigFiles(tokensConfFilePath, cloudRegionsConfFilePath);

            return true;
        }

        /// <summary>
        /// destDir starts empty so the error message has a value even when Path.GetDirectoryName
        /// itself throws. Any exception, including one from a null directory name, becomes a
        /// localized error instead of escaping.
        /// </summary>
        static bool TryCreateParentDirectory(string filePath, out string errorMessage)
        {            
            string destDir = string.Empty;

            try
            {
                destDir = Path.GetDirectoryName(filePath);
                Directory.CreateDirectory(destDir);

                errorMessage = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdConfigureErrorCannotCreateDir,
                    destDir, ex.Message);
                return false;
            }
        }
    }
}
