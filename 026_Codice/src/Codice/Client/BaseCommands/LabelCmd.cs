/*
 * Dispatches the label command to its create, delete and rename subcommands. The description,
 * usage, help and Execute methods all resolve the subcommand through SubCommandFactory with
 * CreateSubCommand, so help text and execution follow the same first argument. When no subcommand
 * can be built, Execute reports the usage text and returns 1.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class LabelCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LABEL");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LABEL");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LABEL");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetDescription(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla, DoGetDescription());
        }

        public override string GetUsage(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetUsage(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla, DoGetDescription(), DoGetUsage());
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetHelp(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla, DoGetDescription(), DoGetUsage(), DoGetHelp());
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            BaseConsoleCmd subCmd = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommand);

            // The subcommand reads the remaining arguments itself from the same cla.
            if (subCmd != null)
                return subCmd.Execute(cla);

            notifier.NotifyError(GetUsage(cla));
            return 1;
        }

        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            // Peeks first, so a word that is not a subcommand keyword stays in the argument
            // stream.
            string command = cla.PeekArgument();
            // Having no further argument means there is no subcommand, and Execute turns that into
            // a usage error.
            if (string.IsNullOrEmpty(command))
                return null;

            bool bSubCommandFound = true;
            BaseConsoleCmd result = null;

            switch(command)
            {
                case "create":
                case "mk":
                    result = new LabelCreateCmd();
                    break;
                case "delete":
                case "rm":
                    result = new LabelDeleteCmd();
                    break;
                case "rename":
                    result = new LabelRenameCmd();
                    break;
                // Any other word is taken as the label name of an implicit create: "label BL01"
                // acts like "label create BL01".
                default:
                    bSubCommandFound = false;
                    result = new LabelCreateCmd();
                    break;
            }

            // Only a recognised keyword is consumed, so the label name is the next argument the
            // subcommand reads.
            if (bSubCommandFound)
                cla.ReadArgument();

            return result;
        }
    }
}
