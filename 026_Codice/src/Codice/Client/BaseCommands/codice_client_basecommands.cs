/*
 * Holds several console commands and the shared option check they use. ChangeRevisionTypeCmd
 * changes the revision type of each path argument, and ChangeRevisionTypeCmdImpl verifies that a
 * path is an existing file before calling the operations handler. ChangeUserPasswordCmd prompts
 * for the old and new passwords, changes the password on the workspace server and then rewrites
 * the locally stored security config. CheckConnectionCmd tests the connection to the workspace
 * server. Each command here first passes its accepted options to CheckCommandOptions.Check, which
 * rejects anything not listed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Triggers;
using Codice.Client.BaseCommands.TubeClient;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;
using Codice.Client.Commands.Mount;
using Codice.Client.Common.EventTracking;
using Codice.CM.WorkspaceServer;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands
{
    public  class ChangeRevisionTypeCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_DESCRIPTION_CHANGEREVISIONTYPE");
        }
        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString ("CMD_USAGE_CHANGEREVISIONTYPE");
        }
        protected override string DoGetHelp()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString ("CMD_HELP_CHANGEREVISIONTYPE");
        }

        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // check options
            string[] expectedOptions = new string[] { "-type", "--type" };
            string message;
            // Both "-type" and "--type" are accepted. When both appear, the "-type" value is used
            // because it comes first in the ?? below.
            if (!CheckCommandOptions.Check(cla, expectedOptions, out message))
            {
                notifier.NotifyError(message);
                return 1;
            }
            
            // Create handlers
            IBaseCommands baseCommands = new BaseCommandsImpl();

            // check cla
            string attrType = cla["-type"] ?? cla["--type"];
            if (attrType == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string itemName;
            // Paths are processed in order, and the first CmException stops the loop with result
            // 1. Changes already made for earlier paths are not undone here.
            while ((itemName = cla.ReadArgument()) != null)
            {
                try
                {
                    baseCommands.ChangeRevisionType(Platform.GetPath(itemName), attrType);
                }
                catch (CmException cme)
                {
                    notifier.NotifyError(
                        Codice.CM.Common.Localization.GetCorrectExceptionMessage(cme.Message));
                    return 1;
                }
            }
            // Reaching this point with zero arguments read means only the type option was given,
            // which is a usage error.
            if (cla.ArgumentReadCount() > 0)	// at least 1
                return 0;
            notifier.NotifyError(GetUsage(cla));
            return 1;
        }
    }

    public class ChangeRevisionTypeCmdImpl : CmdImpl
    {
        public ChangeRevisionTypeCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        /// <summary>
        /// Converts the type name with StringItemType.GetItemTypeEnum and delegates to the enum
        /// overload.
        /// </summary>
        public Codice.CM.Common.EnumRevisionType ChangeType(string path, string targetType)
        {
            Codice.CM.Common.EnumRevisionType attr =
                StringItemType.GetItemTypeEnum(targetType);
            return ChangeType(path, attr);
        }

        /// <summary>
        /// Directories are rejected with ISNOT_FILE and missing paths with ITEM_NOT_FOUND before
        /// the server is contacted. The directory test must come first because File.Exists is false
        /// for a directory.
        /// </summary>
        public Codice.CM.Common.EnumRevisionType ChangeType(
            string path, Codice.CM.Common.EnumRevisionType revType)
        {
            path = Platform.GetPath(path);

            // con check
            if (Directory.Exists(path))
                throw new CmException("ISNOT_FILE", path);
            if (!File.Exists(path))
                throw new CmException("ITEM_NOT_FOUND", path);

            IOperationsHandler opHandler =
                    CmConnection.Get().GetOperationsHandler();

            opHandler.OpChangeRevisionType(path, revType);
            // Returns the requested type as passed in, not a value read back from the server.
            return revType;
        }
    }

    public class ChangeUserPasswordCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_DESCRIPTION_CHANGEUSERPASSWORD");
        }

        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_USAGE_CHANGEUSERPASSWORD");
        }

        protected override string DoGetHelp()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_HELP_CHANGEUSERPASSWORD");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            //check options
            string message;
            if (!CheckCommandOptions.Check(cla, null, out message))
            {
                notifier.NotifyError(message);
                return 1;
            }

            // Only UPWorkingMode supports this command. In any other mode it throws instead of
            // returning an exit code.
            if (ClientConfig.Get().GetSEIDWorkingMode() != SEIDWorkingMode.UPWorkingMode)
                throw new CmException("CHANGEPASSWORD_COMMAND_NOT_AVAILABLE");

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.TypeOldPassword));
            string oldPassword = ConsoleUtils.ReadPassword();

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.TypeNewPassword));
            string newPassword = ConsoleUtils.ReadPassword();

            // Only the new password is checked for emptiness; the old one is used exactly as
            // typed.
            if (string.IsNullOrEmpty(newPassword))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.PasswordCantBeEmpty));
                return 1;
            }

            notifier.NotifyMessageWrite(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ConfirmNewPassword));
            string verify = ConsoleUtils.ReadPassword();

            // Ordinal comparison, so the confirmation must match character for character,
            // including case.
            if (string.CompareOrdinal(newPassword, verify) != 0)
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.PasswordDoesntMatch));
                return 1;
            }

            // The old password is sent through a one-way cipher, with the FIPS setting taken from
            // client config, while the new one is passed as typed. The server call comes before
            // any local change, so a failure there leaves the local config as it was.
            string oldCipherPassword = CryptoServices.GetOneWayCipherPassword(
                oldPassword, ClientConfig.IsFIPSCompliant());

            CmConnection.Get().GetSecurityHandler(
                ClientConfig.Get().GetWorkspaceServer()).ChangeUserPassword(
                oldCipherPassword, newPassword);

            ClientConfigData clientConf = ClientConfig.Get().GetClientConfigData();

            // SecurityConfig keeps its user part and replaces the rest. For example,
            // "dev:oldcipher" becomes "dev:" followed by the cipher of the new password.
            clientConf.SecurityConfig = GetUserNameFromConfigData(
                clientConf.SecurityConfig) + ":" + CryptoServices.GetCipherPassword(newPassword);

            ClientConfig.Get().Save(clientConf);

            // After saving, a profile built from the updated config is stored as temporary, and
            // the connection's credentials for that profile are removed.
            ServerProfile profile = BuildProfile(clientConf);

            CmConnection.Get().GetProfileManager().SaveTemporaryProfile(profile);
            CmConnection.Get().RemoveCredentials(profile);

            notifier.NotifyMessage("\n" +BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.PasswordCorrectlySet));
            return 0;
        }

        /// <summary>
        /// Expects exactly one colon. "dev:x" yields "dev", while "dev" or "a:b:c" throw
        /// INVALID_UP_CONFIG_DATA, so a colon inside the stored cipher would also fail.
        /// </summary>
        static string GetUserNameFromConfigData(string data)
        {
            string[] tokens = data.Split(":".ToCharArray());

            if (tokens.Length != 2)
                throw new CmException("INVALID_UP_CONFIG_DATA");

            return tokens[0];
        }

        static ServerProfile BuildProfile(ClientConfigData configData)
        {
            return ProfileManager.CreateProfile (
                configData.WorkspaceServer,
                SEIDWorkingModeConverter.GetEnumWorkingMode (
                    configData.WorkingMode), configData.SecurityConfig);
        }
    }

    public static class CheckCommandOptions
    {
        /// <summary>
        /// Expected options are lowercased before the comparison, while options from the command
        /// line are compared as GetOptions returns them. A null list accepts no option. The first
        /// unexpected option ends the check with a localized message naming the command and that
        /// option. The expected list is also added to KnownCommandOptions.Common.
        /// </summary>
        public static bool Check(
            Codice.Client.Common.CommandLineArguments cla,
            IEnumerable<string> expectedOptions, out string errorMessage)
        {
            List<string> lstExpectedOptions = new List<string>();

            if(expectedOptions != null)
            {
                foreach (string option in expectedOptions)
                {
                    string opt = option;
                    lstExpectedOptions.Add(opt.ToLowerInvariant());
                }
            }

            KnownCommandOptions.Common.Add(lstExpectedOptions);

            foreach(string command in cla.GetOptions())
            {
                string cmd = command;
                if (lstExpectedOptions.Contains(cmd))
                    continue;

                errorMessage = string.Format(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdUnexpectedOption),
                    cla.Command, cmd);
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Appends as given, without removing duplicates.
        /// </summary>
        public static void AddOptions(List<string> options, params string[] newOptions)
        {
            options.AddRange(newOptions);
        }
    }

    public class CheckConnectionCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
        return Codice.CM.Common.CmHelpLocalization.GetString("CMD_DESCRIPTION_CHECKCONNECTION");
        }
        protected override string DoGetUsage()
        {
        return Codice.CM.Common.CmHelpLocalization.GetString ("CMD_USAGE_CHECKCONNECTION");
        }
        protected override string DoGetHelp()
        {
        return Codice.CM.Common.CmHelpLocalization.GetString ("CMD_HELP_CHECKCONNECTION");
        }
            
        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
			ICmdNotifier notifier = this;
 
			// check op 
			string[] expectedOptions = new string[] { "--silent" }; 
			string message; 
			// Only --silent is accepted, and it suppresses both the success and the failure
			// message, leaving just the exit code.
			if (!CheckCommandOptions.Check(cla, expectedOptions, out message)) 
			{ 
				notifier.NotifyError(message); 
				return 1; 
			} 
			// check silent
			bool bBeSilent = (cla["--silent"] != null);

			// check cla
			if (cla.ReadArgument() != null)
            {
				notifier.NotifyError(GetUsage(cla));
				return 1;
            }
            // Tests the workspace server from client config. The result is 0 when the repository
            // handler reports a working connection and 1 otherwise.
            string repServer = ClientConfig.Get().GetWorkspaceServer();
            if (CmConnection.Get().GetRepositoryHandler(repServer).CheckConnection())
            {
				if (!bBeSilent)
					notifier.NotifyMessage(BaseCommandsLocalization.GetString(
						BaseCommandsLocalization.Name.ConnectionOk));
                return 0;
            }
			if (!bBeSilent)
				NotifyError(BaseCommandsLocalization.GetString(
					BaseCommandsLocalization.Name.ConnectionFail));
			return 1;
        }
    }
}
