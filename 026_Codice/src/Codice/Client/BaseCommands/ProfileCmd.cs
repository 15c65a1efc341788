/*
 * Console command that dispatches to profile subcommands for listing, creating and deleting,
 * chosen by the option word. With no argument to inspect, the help methods return this command's
 * own localized text. Otherwise they hand the subcommand that SubCommandFactory builds through
 * CreateSubCommand to SubCommandHelpBuilder. Execute runs that subcommand, or prints usage and
 * returns 1 when none is produced.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ProfileCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PROFILE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PROFILE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PROFILE");
        }

        public override string GetDescription(Codice.Client.Common.CommandLineArguments cla)
        {
            // When there is no argument object or no argument left, the parent command's own
            // description is returned.
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription();

            return SubCommandHelpBuilder.GetDescription(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla, DoGetDescription());
        }

        public override string GetUsage(Codice.Client.Common.CommandLineArguments cla)
        {
            // Usage text is the description followed by the usage; GetHelp appends the help text
            // as well.
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription() + DoGetUsage();

            return SubCommandHelpBuilder.GetUsage(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla, DoGetDescription(), DoGetUsage());
        }

        public override string GetHelp(Codice.Client.Common.CommandLineArguments cla)
        {
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription() + DoGetUsage() + DoGetHelp();

            return SubCommandHelpBuilder.GetHelp(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla, DoGetDescription(), DoGetUsage(), DoGetHelp());
        }

        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            BaseConsoleCmd subCommand = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommand);

            // When the factory yields no subcommand, the usage is printed and exit code 1 is
            // returned instead of running anything.
            if (subCommand == null)
            {
                NotifyMessage(GetUsage(cla));
                return 1;
            }

            return subCommand.Execute(cla);
        }

        static BaseConsoleCmd CreateSubCommand(Codice.Client.Common.CommandLineArguments cla)
        {
            string option = cla.ReadArgument();

            // A missing or empty option defaults to ProfileListCmd, the same as "ls" or "list".
            if (string.IsNullOrEmpty(option))
                return new ProfileListCmd();

            BaseConsoleCmd cmd = null;
            // Each action accepts a short and a long alias. Any other option leaves cmd null,
            // which Execute turns into the usage message.
            switch (option)
            {
                case "ls":
                case "list":
                    cmd = new ProfileListCmd();
                    break;
                case "mk":
                case "create":
                    cmd = new ProfileCreateCmd();
                    break;
                case "rm":
                case "delete":
                    cmd = new ProfileDeleteCmd();
                    break;
            }
             
            return cmd;
        }
    }
}
