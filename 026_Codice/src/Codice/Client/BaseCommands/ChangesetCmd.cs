/*
 * Implements the changeset console command as a dispatcher. Execute and each help method first
 * pick a subcommand from the arguments through CreateSubCommand. They then either delegate to that
 * subcommand or fall back to this command's own localized texts. Execute prints the usage as an
 * error and returns 1 when no subcommand matches.
 */
using Codice.CM.Common;

using static Codice.Client.BaseCommands.SubCommandFactory;

namespace Codice.Client.BaseCommands
{
    public class ChangesetCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHANGESET");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHANGESET");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHANGESET");
        }

        /// <summary>
        /// GetDescription, GetUsage and GetHelp all pass the possibly null subcommand to
        /// SubCommandHelpBuilder, together with this command's own localized texts.
        /// </summary>
        public override string GetDescription(Common.CommandLineArguments cla)
        {
            BaseConsoleCmd command = GetSubCommand(cla, this, CreateSubCommand);

            return SubCommandHelpBuilder.GetDescription(command, cla, DoGetDescription());
        }

        public override string GetUsage(Common.CommandLineArguments cla)
        {
            BaseConsoleCmd command = GetSubCommand(cla, this, CreateSubCommand);

            return SubCommandHelpBuilder.GetUsage(command, cla, DoGetDescription(), DoGetUsage());
        }

        public override string GetHelp(Common.CommandLineArguments cla)
        {
            BaseConsoleCmd command = GetSubCommand(cla, this, CreateSubCommand);

            return SubCommandHelpBuilder.GetHelp(command, cla, DoGetDescription(), DoGetUsage(), DoGetHelp());
        }

        public override int Execute(Common.CommandLineArguments cla)
        {
            Commands.ICmdNotifier printer = this;

            BaseConsoleCmd command = GetSubCommand(cla, this, CreateSubCommand);

            // Reached when CreateSubCommand returns null, that is for any word other than the
            // listed aliases; the exit code 1 signals failure.
            if (command == null)
            {
                printer.NotifyError(GetUsage(cla));
                return 1;
            }

            return command.Execute(cla);
        }

        static BaseConsoleCmd CreateSubCommand(Common.CommandLineArguments cla)
        {
            // The next argument selects the subcommand, and several aliases map to each class:
            // both "mv" and "move" give ChangesetMoveCmd, while a word such as "copy" falls to
            // default and yields null.
            switch (cla.ReadArgument())
            {
                case "move":
                case "mv":
                    return new ChangesetMoveCmd();
                case "delete":
                case "remove":
                case "rm":
                    return new ChangesetDeleteCmd();
                case "edit":
                case "editcomment":
                    return new ChangesetEditCommentCmd();
                default:
                    return null;
            }
        }
    }
}
