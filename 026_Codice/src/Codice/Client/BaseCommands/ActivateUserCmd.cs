/*
 * Activates one or more users on a server chosen by --server, one per free argument. Each name is
 * looked up on that server and then activated through its security handler. A failure on one name
 * is reported and the loop moves on to the next name, but the exit code becomes Error. A call with
 * no user names prints the usage text instead.
 */
using System;

using log4net;

using Codice.Client.Common;
using Codice.Client.Commands;

using Codice.CM.Common;
using Codice.CM.Interfaces;

using SEID = Codice.CM.Common.SEID;

namespace Codice.Client.BaseCommands
{
    public class ActivateUserCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ACTIVATEUSER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ACTIVATEUSER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ACTIVATEUSER");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] options = new string[]{ "--server" };

            if (!CheckCommandOptions.Check(
                cla, options, out string errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return (int)BaseCommandsExitCode.Error;
            }

            string server = LicenseInfoCmd.GetTargetServer(cla["--server"]);

            // Starts as Success and drops to Error as soon as any one user fails, and a later
            // success does not restore it.
            int nResult = (int)BaseCommandsExitCode.Success;
            string userName;

            while((userName = cla.ReadArgument()) != null)
            {
                if (!ActivateUser(notifier, userName, server))
                    nResult = (int)BaseCommandsExitCode.Error;
            }

            // A positive read count means at least one name was given, so the combined result is
            // returned. Otherwise the usage text is shown.
            if (cla.ArgumentReadCount() > 0)
                return nResult;

            notifier.NotifyError(GetUsage(cla));
            return (int)BaseCommandsExitCode.Error;
        }

        /// <summary>
        /// Returns false, never throws, for either an unknown user or any exception. In both cases
        /// the error goes through the notifier, so the caller only has to track the result.
        /// </summary>
        static bool ActivateUser(
            ICmdNotifier notifier, string userName, string server)
        {
            try
            {
                // The user is looked up on the server chosen by --server, where activation goes.
                SEID userSeid = UserInfo.Get().GetSeidFromNameOnServer(
                    server, userName, bIsGroup: false);

                if (userSeid == null)
                {
                    notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.UserDoesntExists, userName));
                    return false;
                }

               CmConnection.Get().GetSecurityHandler(server).ActivateUser(userSeid);

                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.SuccesfullyActivated, userName));

                return true;
            }
            catch (Exception ex)
            {
                notifier.NotifyError(Localization.GetCorrectExceptionMessage(ex.Message));
                return false;
            }
        }
    }
}
