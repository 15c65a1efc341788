/*
 * Sends the partial shelve command to a sub-command chosen by its first argument: create or mk,
 * delete or rm, and apply. Description, usage and help requests use a factory that yields no
 * command for an unknown word, so the parent's own text is shown. Execution instead treats an
 * unknown word as the start of a create command and does not consume it. Delete is the only
 * sub-command whose help texts are looked up under partial shelve keys; the others supply their
 * own texts.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;

namespace Codice.Client.BaseCommands
{
    public class PartialShelvesetCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_PARTIAL_SHELVESET");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_PARTIAL_SHELVESET");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_PARTIAL_SHELVESET");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            BaseConsoleCmd cmd = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommandForHelp);

            // With no recognised sub-command, only the parent's description is returned.
            if (cmd == null)
                return DoGetDescription();

            string commandKey;
            // A type listed in mHelpPrefixes gets its text from keys with the partial shelve
            // prefix. For example, ShelvesetDeleteCmd maps to DELETE and reads
            // CMD_DESCRIPTION_PARTIAL_SHELVESET_DELETE.
            if (mHelpPrefixes.TryGetValue(cmd.GetType(), out commandKey))
                return GetPartialShelvesetCommandDescription(commandKey);

            return cmd.GetDescription(cla);
        }

        public override string GetUsage(CommandLineArguments cla)
        {
            BaseConsoleCmd cmd = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommandForHelp);

            // Without a sub-command, the usage is the parent's description followed by its usage.
            if (cmd == null)
                return DoGetDescription() + DoGetUsage();

            string commandKey;
            if (mHelpPrefixes.TryGetValue(cmd.GetType(), out commandKey))
                return GetPartialShelvesetCommandUsage(commandKey);

            return cmd.GetUsage(cla);
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            BaseConsoleCmd cmd = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommandForHelp);

            // Without a sub-command, the full help is the parent's description, usage and help
            // texts concatenated in that order.
            if (cmd == null)
                return DoGetDescription() + DoGetUsage() + DoGetHelp();

            string commandKey;
            if (mHelpPrefixes.TryGetValue(cmd.GetType(), out commandKey))
                return GetPartialShelvesetCommandHelp(commandKey);

            return cmd.GetHelp(cla);
        }

        public override int Execute(CommandLineArguments cla)
        {
            BaseConsoleCmd cmd = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommandForExecution);

            // If the factory yields no command, the usage text is printed and the exit code is 1.
            if (cmd == null)
            {
                NotifyMessage(GetUsage(cla));
                return 1;
            }

            return cmd.Execute(cla);
        }

        static BaseConsoleCmd CreateSubCommandForHelp(CommandLineArguments cla)
        {
            return CreateSubCommand(cla, true);
        }

        static BaseConsoleCmd CreateSubCommandForExecution(
            CommandLineArguments cla)
        {
            return CreateSubCommand(cla, false);
        }

        static BaseConsoleCmd CreateSubCommand(
            CommandLineArguments cla, bool bForHelp)
        {
            bool bIsArgumentRead = true;

            BaseConsoleCmd result;
            // The argument is peeked rather than read, so it is consumed only when it names a
            // sub-command.
            switch (cla.PeekArgument())
            {
                case "create":
                case "mk":
                    result = new PartialShelvesetCreateCmd();
                    break;
                case "delete":
                case "rm":
                    result = new ShelvesetDeleteCmd();
                    break;
                case "apply":
                    result = new PartialShelvesetApplyCmd();
                    break;
                default:

                    // For help, an unknown first word means there is no sub-command, so the
                    // callers above fall back to the parent texts.
                    if (bForHelp)
                        return null;

                    // For execution, the word stays unread and is left for the create command as
                    // its own argument. For example, a first argument foo.c gives a create command
                    // with foo.c still pending.
                    bIsArgumentRead = false;
                    result = new PartialShelvesetCreateCmd();
                    break;
            }

            // Drops the matched sub-command word so the sub-command sees only its own arguments.
            if (bIsArgumentRead)
                cla.ReadArgument();

            return result;
        }

        /// <summary>
        /// Concatenates the description, usage and help texts whose keys end with the given suffix.
        /// </summary>
        static string GetPartialShelvesetCommandHelp(string commandKey)
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_PARTIAL_SHELVESET_" + commandKey) +
                    CmHelpLocalization.GetString(
                        "CMD_USAGE_PARTIAL_SHELVESET_" + commandKey) +
                    CmHelpLocalization.GetString(
                        "CMD_HELP_PARTIAL_SHELVESET_" + commandKey);
        }

        static string GetPartialShelvesetCommandUsage(string commandKey)
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_PARTIAL_SHELVESET_" + commandKey) +
                    CmHelpLocalization.GetString(
                        "CMD_USAGE_PARTIAL_SHELVESET_" + commandKey);
        }

        static string GetPartialShelvesetCommandDescription(string commandKey)
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_PARTIAL_SHELVESET_" + commandKey);
        }

        /// <summary>
        /// Only ShelvesetDeleteCmd is listed; every other sub-command supplies its help through its
        /// own GetDescription, GetUsage and GetHelp.
        /// </summary>
        static Dictionary<Type, string> mHelpPrefixes =
            new Dictionary<Type, string>
            {
                { typeof(ShelvesetDeleteCmd), "DELETE" },
            };
    }
}
