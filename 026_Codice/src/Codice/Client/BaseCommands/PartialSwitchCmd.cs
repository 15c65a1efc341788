/*
 * Switches a partial workspace to another branch from the command line. It checks the options,
 * reads the branch spec and any configured paths, checks the argument count and resolves the
 * workspace and repository from the path. It refuses a branch that resolves to a different
 * repository. The switch itself runs in PartialSwitchCmdImpl, which either updates the whole
 * workspace or configures the given paths, sharing one UpdateProgress with the progress notifier;
 * the error messages collected there decide the exit code.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.WorkspaceServer;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.Client.GameUI.Update;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class PartialSwitchCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_SWITCH");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_SWITCH");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PARTIAL_SWITCH");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] paramList = {
                "--silent", "--report", "--configure", "--ignorefailed", "--ignorecase", "--noinput"};

            string message;
            if (!CheckCommandOptions.Check(cla, paramList, out message))
            {
                notifier.NotifyError(message);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // The first argument is the branch spec, which is later passed to GetBranchInfo.
            string argInput = cla.ReadArgument();

            bool bSilent = cla["--silent"] != null;

            // Silent mode overrides --report.
            bool bReport = cla["--report"] != null && !bSilent;

            bool bConfigure = cla["--configure"] != null;

            List<ConfiguredPath> paths = PartialConfigureCmd.ReadPaths(cla);

            // Without --configure, exactly two arguments must have been read at this point; with
            // it, at least three. Any other count prints the usage and exits with 1.
            if ((!bConfigure && cla.ArgumentReadCount() != 2) ||
                (bConfigure && cla.ArgumentReadCount() < 3))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string path = GetWorkspacePath(cla);

            WorkspaceInfo wkInfo = GetWorkspaceFromPath(path, true);

            RepositoryInfo repInfo = GetRepositoryFromPath(path);
            RepositoryInfo branchRepInfo = repInfo;

            // branchRepInfo is passed by ref and may be replaced by the repository the branch spec
            // names; comparing it with repInfo below detects a switch across repositories.
            BranchInfo branchInfo = SwitchToBranchCmd.GetBranchInfo(argInput, ref branchRepInfo);

            if (branchInfo == null)
            {
                throw new CmClientException(
                    "BRANCH_DOESNOTEXIST",
                    argInput);
            }

            if (!repInfo.Equals(branchRepInfo))
            {
                string sMsg = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CannotChangeRepoPartialSwitch);

                notifier.NotifyRawError(sMsg, ERROR_MSG_PREFIX, sMsg);
                return 1;
            }

            UpdateProgress updateProgress = new UpdateProgress();
            PartialUpdateCmd.UpdateProgressNotifier updateProgressNotifier =
                new PartialUpdateCmd.UpdateProgressNotifier(notifier, updateProgress, wkInfo.ClientPath);

            // The notifier runs only when not silent, and the finally block uses the same
            // condition when stopping it.
            if (!bSilent)
                updateProgressNotifier.Start();
            try
            {
                // The questioner and shelve operations go to the pending-changes check that runs
                // before the selector changes; SkipInterative decides whether its questions are
                // ignored.
                var cmd = PartialSwitchCmdImpl.Build(
                    this,
                    new CliShelvePendingChangesQuestioner(
                        GetConsolePrinter(),
                        GetConsoleReader(),
                        KnownCommandOptions.SkipInterative.IsIgnoreQuestionsSet(cla)),
                    new CliShelveBeforeSwitchOperations(notifier));

                if (bConfigure)
                {
                    cmd.SetSelectorAndConfigure(
                        repInfo,
                        wkInfo,
                        branchInfo.Name,
                        paths,
                        updateProgress,
                        cla["--ignorecase"] != null,
                        cla["--ignorefailed"] != null);
                    }
                else
                {
                    cmd.SetSelectorAndUpdate(
                        repInfo,
                        wkInfo,
                        branchInfo.Name,
                        updateProgress);
                }

                // The report is printed only after a plain update, not after configure.
                if (bReport && !bConfigure)
                    updateProgressNotifier.PrintReport(updateProgress);

                // Success depends only on the error messages collected in updateProgress, not on
                // what the switch call returns.
                if (updateProgress.ErrorMessages.Count == 0)
                    return 0;

                updateProgressNotifier.PrintErrors(
                    updateProgress.ErrorMessages, notifier);

                return 1;
            }
            finally
            {
                if (!bSilent)
                    updateProgressNotifier.Stop();
            }
        }
    }
}
