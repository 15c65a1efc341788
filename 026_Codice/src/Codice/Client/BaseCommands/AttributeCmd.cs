/*
 * Dispatches the attribute command to one of six subcommands, chosen by the first positional
 * argument. Execute and the three help methods each ask SubCommandFactory for a subcommand,
 * passing CreateSubCommand as the factory. So the word after the command name decides both what
 * runs and whose help text is built, and the parent's own localized strings are passed along for
 * SubCommandHelpBuilder to use. When no subcommand matches, Execute prints the parent usage and
 * returns 1.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class AttributeCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ATTRIBUTE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ATTRIBUTE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ATTRIBUTE");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetDescription(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand), cla, DoGetDescription());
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
            // The same argument reader is handed on, so the chosen subcommand reads its own
            // arguments from the position just after the subcommand word.
            BaseConsoleCmd subCommand = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);

            if (subCommand != null)
                return subCommand.Execute(cla);

            notifier.NotifyError(GetUsage(cla));
            return 1;
        }

        /// <summary>
        /// Consumes one argument and maps it to a new subcommand instance, and create and delete
        /// each also accept a short alias. For example, "mk status" yields AttributeCreateCmd,
        /// which then reads "status". An unknown word, or no word at all, falls to the default
        /// branch and gives null.
        /// </summary>
        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            string command = cla.ReadArgument();
            switch (command)
            {
                case "create":
                case "mk":
                    return new AttributeCreateCmd();
                case "delete":
                case "rm":
                    return new AttributeDeleteCmd();
                case "rename":
                    return new AttributeRenameCmd();
                case "edit":
                    return new AttributeEditCmd();
                case "set":
                    return new AttributeSetCmd();
                case "unset":
                    return new AttributeUnsetCmd();
                default:
                    return null;
            }
        }
    }
}
