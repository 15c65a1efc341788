/*
 * Implements the remove command. RmCmd only dispatches: help, usage and Execute all resolve a
 * subcommand through SubCommandFactory with CreateSubCommand, which looks at the next argument.
 * RmControlledCmd checks options, builds output and error formats and delete flags, then deletes
 * the paths through RmControlledCmdImpl and reports a result for each item.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// cm rm
    /// </summary>
    public class RmCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REMOVE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REMOVE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REMOVE");
        }

        /// <summary>
        /// The help texts depend on the resolved subcommand, so these overrides resolve it from the
        /// arguments before building text.
        /// </summary>
        public override string GetDescription(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetDescription(
                SubCommandFactory.GetSubCommand(
                    cla, this, CreateSubCommand), cla, DoGetDescription());
        }

        public override string GetUsage(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetUsage(
                SubCommandFactory.GetSubCommand(
                    cla, this, CreateSubCommand), cla, DoGetDescription(), DoGetUsage());
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetHelp(
                SubCommandFactory.GetSubCommand(
                    cla, this, CreateSubCommand), cla, DoGetDescription(), DoGetUsage(), DoGetHelp());
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            BaseConsoleCmd subCommand =
                SubCommandFactory.GetSubCommand(
                    cla, this, CreateSubCommand);

            if (subCommand != null)
                return subCommand.Execute(cla);

            // This is reached only when no subcommand resolves, for example with no arguments at
            // all; usage is then printed as an error with exit code 1.
            notifier.NotifyError(GetUsage(cla));
            return 1;
        }

        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            // PeekArgument does not consume the argument, so in the default case a path such as
            // "foo.txt" in "cm rm foo.txt" stays available for RmControlledCmd to read as a path.
            string nextArg = cla.PeekArgument();

            // A null or empty next argument yields no subcommand, and Execute then reports usage.
            if (string.IsNullOrEmpty(nextArg))
                return null;

            if (nextArg.Equals("private"))
            {
                // The subcommand keyword is consumed so that it is not later taken as a path.
                cla.ReadArgument();
                return new RmPrivateCmd();
            }

            if (nextArg.Equals("controlled"))
            {
                cla.ReadArgument();
                return new RmControlledCmd();
            }

            return new RmControlledCmd();
        }
    }

    /// <summary>
    /// cm rm controlled
    /// </summary>
    public class RmControlledCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REMOVE_CONTROLLED");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REMOVE_CONTROLLED");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REMOVE_CONTROLLED");
        }

        /// <summary>
        /// Perform the rm operation
        /// </summary>
        /// <param name="cla">Command-line options</param>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string unrecognizedOption;
            string[] supportedOptions =
            {
                "--format", "--errorformat", "--nodisk", "--coparent"
            };

            // An unsupported option stops the command with exit code 1 before anything is deleted.
            if (!CheckCommandOptions.Check(
                cla, supportedOptions, out unrecognizedOption))
            {
                notifier.NotifyError(unrecognizedOption);
                return 1;
            }

            string defaultOutput =
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdMessageRemoveItem);

            // The error format is applied with the path as {0} and the message as {1}, so the
            // default shows only the message.
            string defaultError = "{1}";

            string outputFormat = FormatString.GetInfoFormatString(
                cla["--format"], defaultOutput, "message", "code");

            string errorFormat = FormatString.GetInfoFormatString(
                cla["--errorformat"], defaultError, "item", "message");

            // The flags always include DontThrowOnError. Disk deletion is on unless --nodisk is
            // given, and --coparent adds CheckOutParent.
            DeleteModifiers mod = DeleteModifiers.DontThrowOnError;

            if (cla["--nodisk"] == null)
                mod |= DeleteModifiers.DeleteOnDisk;

            if (cla["--coparent"] != null)
                mod |= DeleteModifiers.CheckOutParent;

            bool deleted = RemovePaths(
                notifier, 
                cla.GetPathsFromArguments(), 
                outputFormat, errorFormat, mod);

            // RemovePaths has already run by this point. If no arguments were read, its result is
            // not used, and usage is reported with exit code 1.
            if (cla.ArgumentReadCount() > 0)
                return deleted ? 0 : 1;

            notifier.NotifyError(GetUsage(cla));
            return 1;
        }

        /// <summary>
        /// Returns true only if every returned entry has a null Error. An exception thrown by
        /// Delete is reported as a single error and returns false.
        /// </summary>
        static bool RemovePaths(
            ICmdNotifier notifier,
            string[] paths,
            string outputFormat,
            string errorFormat,
            DeleteModifiers flags)
        {
            try
            {
                bool result = true;

                var errors = RmControlledCmdImpl.Delete(
                                paths, 
                                flags);

                // For example, with two paths where one fails, one success line and one error line
                // are printed, the result is false, and the command exits with 1.
                foreach (ItemError error in errors)
                {
                    if (error.Error == null)
                    {
                        // Success lines are formatted with the path as {0} and 0 as {1}.
                        notifier.NotifyMessage(String.Format(
                                outputFormat, error.Path, 0));
                        continue;
                    }

                    result = false;
                    notifier.NotifyError(String.Format(
                        errorFormat, error.Path, 
                        Localization.GetCorrectExceptionMessage(error.Error.Message)));
                }

                return result;
            }
            catch (Exception e)
            {
                notifier.NotifyError(Localization.GetCorrectExceptionMessage(e.Message));
                return false;
            }
        }
    }
}
