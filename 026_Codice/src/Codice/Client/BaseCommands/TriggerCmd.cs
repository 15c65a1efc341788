/*
 * Top-level trigger command that routes to one sub-command, chosen by the next raw argument.
 * Description, usage and help each resolve the sub-command through SubCommandFactory and defer to
 * it, falling back to this command's own texts through SubCommandHelpBuilder. Execute runs the
 * resolved sub-command with the same arguments or, when none matches, prints usage and returns the
 * error code.
 */
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class TriggerCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_TRIGGER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_TRIGGER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_TRIGGER");
        }

        /// <summary>
        /// The sub-command is resolved by the same delegate that Execute uses, so help for "trigger
        /// create" shows the create command's own text rather than this command's.
        /// </summary>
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
                DoGetDescription(), DoGetUsage());
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetHelp(
                SubCommandFactory.GetSubCommand(
                    cla, this, CreateSubCommand),
                cla,
                DoGetDescription(), DoGetUsage(), DoGetHelp());
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            BaseConsoleCmd subCommand = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommand);

            if (subCommand != null)
                return subCommand.Execute(cla);

            // The usage text is reported as an error, and nothing else is done for a missing or
            // unrecognized sub-command name.
            notifier.NotifyError(GetUsage(cla));

            return BaseCommandsConstants.EXIT_CODE_ERROR;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "ls" and "list" both give the list command but
        /// "List" gives null. A null argument also falls to default. Each call creates a new
        /// command instance.
        /// </summary>
        static BaseConsoleCmd CreateSubCommand(
            CommandLineArguments cla)
        {
            switch (cla.ReadRawArgument())
            {
                case "create":
                case "mk":
                    return new TriggerCreateCmd();

                case "delete":
                case "rm":
                    return new TriggerDeleteCmd();

                case "list":
                case "ls":
                    return new TriggerListCmd();

                case "edit":
                    return new TriggerEditCmd();

                case "showtypes":
                    return new TriggerShowTypesCmd();

                default:
                    return null;
            }
        }
    }
}
