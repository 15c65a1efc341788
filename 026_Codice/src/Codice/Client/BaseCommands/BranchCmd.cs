/*
 * Runs the branch console command by turning the next command-line argument into a branch
 * subcommand and executing it. Execute, GetDescription, GetUsage and GetHelp all get that
 * subcommand from SubCommandFactory.GetSubCommand with CreateSubCommand as the builder. The help
 * methods hand the subcommand and this command's localized texts to SubCommandHelpBuilder. If no
 * subcommand is built, Execute reports this command's usage as an error.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class BranchCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_BRANCH");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_BRANCH");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_BRANCH");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetDescription(
                SubCommandFactory.GetSubCommand(
                    cla, this, CreateSubCommand),
                cla,
                DoGetDescription());
        }

        public override string GetUsage(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetUsage(
                SubCommandFactory.GetSubCommand(
                    cla, this, CreateSubCommand),
                cla,
                DoGetDescription(),
                DoGetUsage());
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetHelp(
                SubCommandFactory.GetSubCommand(
                    cla, this, CreateSubCommand),
                cla,
                DoGetDescription(),
                DoGetUsage(),
                DoGetHelp());
        }

        /// <summary>
        /// Returns the subcommand's exit code, or 1 after writing usage as an error when no
        /// subcommand was built.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommand);

            if (subCmd != null)
                return subCmd.Execute(cla);

            notifier.NotifyError(GetUsage(cla));

            return 1;
        }

        /// <summary>
        /// Chooses a subcommand from the next argument, consuming that argument only when it is a
        /// subcommand keyword.
        /// </summary>
        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            // Peeks rather than reads, so the token stays in place until the switch decides
            // whether it is a keyword.
            string command = cla.PeekArgument();

            // With no argument left, no subcommand is built.
            if (string.IsNullOrEmpty(command))
                return null;

            bool bConsumeArgument = true;
            BaseConsoleCmd result = null;

            switch (command)
            {
                case "mk":
                case "create":
                    result = new BranchCreateCmd();
                    break;
                case "rm":
                case "delete":
                    result = new BranchDeleteCmd();
                    break;
                case "rename":
                    result = new BranchRenameCmd();
                    break;
                case "history":
                    result = new BranchHistoryCmd();
                    break;
                case "showmain":
                    result = new BranchShowMainCmd();
                    break;
                case "showmerges":
                    result = new BranchShowMergesCmd();
                    break;
                // Any other token, such as a branch name, selects creation but stays unread, so
                // "branch main/task1" works like "branch create main/task1".
                default:
                    bConsumeArgument = false;
                    result = new BranchCreateCmd();
                    break;
            }

            // Drops the keyword so the subcommand reads its own arguments next.
            if (bConsumeArgument)
                cla.ReadArgument();

            return result;
        }
    }
}
