/*
 * Deactivates one or more users named on the command line against a chosen server. Execute
 * validates options, then hands each positional name to DeactivateUser, which resolves it to a
 * SEID (or builds one directly under --nosolveuser), asks the server's security handler to
 * deactivate it and reports the outcome, continuing past failures.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class DeactivateUserCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_DEACTIVATEUSER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_DEACTIVATEUSER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_DEACTIVATEUSER");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // Any option outside these two makes Check fail, and the command returns 1 before
            // contacting a server.
            string[] availableParams = { "--nosolveuser", "--server" };

            string error;
            if (!CheckCommandOptions.Check(cla, availableParams, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            string targetServer = LicenseInfoCmd.GetTargetServer(cla["--server"]);

            // Without --nosolveuser, names are looked up on the server; with it, the name is used
            // as given.
            bool bSolveUser = (cla["--nosolveuser"] == null);

            int exitValue = 0;

            string userName;
            // Each failing user sets the exit code to 1, but the loop still processes the
            // remaining names.
            while ((userName = cla.ReadArgument()) != null)
            {
                if (!DeactivateUser(notifier, userName, bSolveUser, targetServer))
                    exitValue = 1;
            }

            // When no user name was given at all, usage is printed and the result is 1.
            if (cla.ArgumentReadCount() > 0)
                return exitValue;

            notifier.NotifyError(GetUsage(cla));
            return 1;
        }

        /// <summary>
        /// Returns true only when the server call completed; a failed lookup or any exception is
        /// reported through the notifier and returns false, so one bad name does not abort the
        /// batch.
        /// </summary>
        static bool DeactivateUser(ICmdNotifier notifier, string userName, bool solveUser, string server)
        {
            try
            {
                SEID seid = null;

                if (solveUser)
                {
                    seid = CmConnection.Get().GetSecurityHandler(server).GetSEIDFromName(userName, false);
                }
                else
                {
                    seid = new SEID(userName, false);
                }

                // Only the lookup path can produce null here; the directly built SEID is never
                // null.
                if (seid == null)
                {
                    notifier.NotifyError(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdErrorNoSuchUser, userName));
                    notifier.NotifyError(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdErrorNoSuchUserDuCommandHint));
                    return false;
                }

                CmConnection.Get().GetSecurityHandler(server).DeactivateUser(seid);

                notifier.NotifyMessage(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UserDeactivated, userName));
                return true;
            }
            catch (System.Exception ex)
            {
                notifier.NotifyError(Localization.GetCorrectExceptionMessage(ex.Message));
                return false;
            }
        }
    }
}
