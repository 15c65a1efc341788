/*
 * Dispatches the partial command to a subcommand that CreateSubCommand picks from the next
 * command-line argument, through SubCommandFactory. Execute runs the chosen subcommand, or prints
 * the usage as an error and returns 1 when nothing matches. The description, usage and help
 * getters resolve the subcommand the same way. With no match they return this command's own
 * localized text. For types listed in mHelpPrefixes they build partial-specific text from keys
 * ending in the listed prefix, and for other types they defer to the subcommand's own getters.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class PartialCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Get command documentation
        /// </summary>
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_PARTIAL");
        }

        /// <summary>
        /// Get command usage format
        /// </summary>
        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_PARTIAL");
        }

        /// <summary>
        /// Get command help
        /// </summary>
        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_PARTIAL");
        }

        /// <summary>
        /// Gets the description of the command or its subcommand
        /// </summary>
        public override string GetDescription(CommandLineArguments cla)
        {
            BaseConsoleCmd baseConsoleCmd = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommand);

            if (baseConsoleCmd == null)
                return DoGetDescription();

            string helpPrefix;
            // Shared commands get text worded for partial mode; for example, AddCmd maps to ADD
            // and yields the string under CMD_DESCRIPTION_PARTIAL_ADD.
            if (mHelpPrefixes.TryGetValue(baseConsoleCmd.GetType(), out helpPrefix))
                return GetPartialCommandDescription(helpPrefix);

            return baseConsoleCmd.GetDescription(cla);
        }

        /// <summary>
        /// Gets the usage of the command or its subcommand
        /// </summary>
        public override string GetUsage(CommandLineArguments cla)
        {
            BaseConsoleCmd baseConsoleCmd = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommand);

            // With no subcommand, usage is the description followed by the usage text, so the
            // error printed by Execute carries both.
            if (baseConsoleCmd == null)
                return DoGetDescription() + DoGetUsage();

            string helpPrefix;
            if (mHelpPrefixes.TryGetValue(baseConsoleCmd.GetType(), out helpPrefix))
                return GetPartialCommandUsage(helpPrefix);

            return baseConsoleCmd.GetUsage(cla);
        }

        /// <summary>
        /// Gets the help of the command or its subcommand
        /// </summary>
        public override string GetHelp(CommandLineArguments cla)
        {
            BaseConsoleCmd baseConsoleCmd = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommand);

            // Each level adds one more piece: description, then usage, then help.
            if (baseConsoleCmd == null)
                return DoGetDescription() + DoGetUsage() + DoGetHelp();

            string helpPrefix;
            if (mHelpPrefixes.TryGetValue(baseConsoleCmd.GetType(), out helpPrefix))
                return GetPartialCommandHelp(helpPrefix);

            return baseConsoleCmd.GetHelp(cla);
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            BaseConsoleCmd baseConsoleCmd = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommand);

            if (baseConsoleCmd != null)
                return baseConsoleCmd.Execute(cla);

            // GetUsage resolves the subcommand from cla again before building the text it returns.
            notifier.NotifyError(GetUsage(cla));
            return 1;
        }

        /// <summary>
        /// Reads one argument and maps it to a new command instance. Most commands accept a short
        /// alias as well as the full name; for example, co and checkout both give CheckoutCmd.
        /// Matching is exact and case-sensitive, and any other value, including null, returns null.
        /// </summary>
        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            string command = cla.ReadArgument();

            switch (command)
            {
                case "configure":
                    return new PartialConfigureCmd();
                case "add":
                    return new AddCmd();
                case "mv":
                case "move":
                    return new MoveCmd();
                case "rm":
                case "remove":
                    return new RmCmd();
                case "co":
                case "checkout":
                    return new CheckoutCmd();
                case "unco":
                case "undocheckout":
                    return new UndoCheckoutCmd();
                case "undo":
                    return new UndoCmd();
                // Checkin, shelve, update and switch get partial-specific classes, so they are not
                // in mHelpPrefixes and supply their own help.
                case "ci":
                case "checkin":
                    return new PartialCheckinCmd();
                case "shelve":
                case "shelveset":
                    return new PartialShelvesetCmd();
                case "upd":
                case "update":
                    return new PartialUpdateCmd();
                case "stb":
                case "switch":
                    return new PartialSwitchCmd();
            }

            return null;
        }

        /// <summary>
        /// The prefix is appended to each key; for ADD this concatenates
        /// CMD_DESCRIPTION_PARTIAL_ADD, CMD_USAGE_PARTIAL_ADD and CMD_HELP_PARTIAL_ADD in that
        /// order.
        /// </summary>
        static string GetPartialCommandHelp(string commandKey)
        {
            return
                CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_" + commandKey) +
                CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_" + commandKey) +
                CmHelpLocalization.GetString("CMD_HELP_PARTIAL_" + commandKey);
        }

        static string GetPartialCommandUsage(string commandKey)
        {
            return
                CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_" + commandKey) +
                CmHelpLocalization.GetString("CMD_USAGE_PARTIAL_" + commandKey);
        }

        static string GetPartialCommandDescription(string commandKey)
        {
            return
                CmHelpLocalization.GetString("CMD_DESCRIPTION_PARTIAL_" + commandKey);
        }

        /// <summary>
        /// Keys are the shared, non-partial command types whose help must be replaced with partial
        /// wording. Lookup uses the exact runtime type, so a subclass of one of these types would
        /// not match. PartialConfigureCmd and the Partial*Cmd classes are not keys.
        /// </summary>
        static Dictionary<System.Type, string> mHelpPrefixes =
            new System.Collections.Generic.Dictionary<System.Type, string>
        {
            {typeof(AddCmd), "ADD"},
            {typeof(CheckoutCmd), "CHECKOUT"},
            {typeof(MoveCmd), "MOVE"},
            {typeof(RmCmd), "REMOVE"},
            {typeof(UndoCheckoutCmd), "UNDOCHECKOUT"},
            {typeof(UndoCmd), "UNDO"},
        };
    }
}
