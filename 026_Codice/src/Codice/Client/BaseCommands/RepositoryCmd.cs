/*
 * Front for the repository command family: the first argument selects a create, delete, list,
 * rename or add subcommand, which then executes with the remaining arguments. With no argument,
 * the help methods return this command's own texts. Otherwise SubCommandHelpBuilder combines those
 * texts with the selected subcommand. The first argument is only peeked, so it stays in place
 * until CreateSubCommand decides whether it names a subcommand.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class RepositoryCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REPOSITORY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REPOSITORY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REPOSITORY");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription();

            return SubCommandHelpBuilder.GetDescription(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla,
                DoGetDescription());
        }

        /// <summary>
        /// Without an argument, usage is the description followed by the usage text, and GetHelp
        /// also appends the help text.
        /// </summary>
        public override string GetUsage(CommandLineArguments cla)
        {
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription() + DoGetUsage();

            return SubCommandHelpBuilder.GetUsage(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla,
                DoGetDescription(),
                DoGetUsage());
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            if (cla == null || cla.PeekArgument() == null)
                return DoGetDescription() + DoGetUsage() + DoGetHelp();

            return SubCommandHelpBuilder.GetHelp(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla,
                DoGetDescription(),
                DoGetUsage(),
                DoGetHelp());
        }

        /// <summary>
        /// Returns the subcommand's exit code. If no subcommand is produced, it prints usage and
        /// returns 1.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            Codice.Client.Commands.ICmdNotifier notifier = this;

            BaseConsoleCmd command = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);
            if (command != null)
                return command.Execute(cla);

            notifier.NotifyError(GetUsage(cla));

            return 1;
        }

        /// <summary>
        /// Maps the first argument to a subcommand, with aliases mk/create, rm/delete and ls/list.
        /// Matching is case-sensitive, so "LIST" falls to the default branch.
        /// </summary>
        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            string sCommand = cla.PeekArgument();

            // if no subcommand is given, default to list.
            if (String.IsNullOrEmpty(sCommand))
                return new RepositoryListCmd();

            bool bCommandStendsForSubCommand = true;
            BaseConsoleCmd command = null;

            switch (sCommand)
            {
                case "mk":
                case "create":
                    command = new RepositoryCreateCmd();
                    break;
                case "rm":
                case "delete":
                    command = new RepositoryDeleteCmd();
                    break;
                case "ls":
                case "list":
                    command = new RepositoryListCmd();
                    break;
                case "rename":
                    command = new RepositoryRenameCmd();
                    break;
                case "add":
                    command = new RepositoryAddCmd();
                    break;
                default:
                    // if no subcommand is given, default to create (backwards compat).
                    // issue: "cm repository foo@bar" would be "cm repository foo" with
                    // server info. that would fail. we assume here because of express
                    // cli support "cm repository add" that users wouldn't do that.
                    bCommandStendsForSubCommand = false;
                    command = new RepositoryCreateCmd();
                    break;
            }

            // Only a recognised keyword is consumed. In the default case the token is left in
            // place, so RepositoryCreateCmd reads it as its own argument.
            if (bCommandStendsForSubCommand)
                cla.ReadArgument();

            return command;
        }
    }
}
