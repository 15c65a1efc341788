/*
 * Implements the clone console command. Execute parses the command line into clone options and
 * passes them, with the current repository and the output-redirection flag, to
 * ReplicationCmdImpl.Clone, whose return value becomes the exit code. GetCloneOptions reports each
 * problem through the notifier and returns null. Execute answers that null by printing the usage
 * text and returning 1.
 */
using System.Text;

using Codice.Client.BaseCommands.Replication;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class CloneCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CLONE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CLONE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CLONE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // The command object itself is the notifier, and it is also passed as the second
            // argument to ReplicationCmdImpl.
            ICmdNotifier notifier = this;
            ReplicationCmdImpl.CloneOptions cloneOptions = GetCloneOptions(
                notifier, cla);

            if (cloneOptions == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            var replicationCmd = new ReplicationCmdImpl(notifier, this);

            return replicationCmd.Clone(
                GetCurrentRepository(),
                cloneOptions,
                IsOutputRedirected);
        }

        static ReplicationCmdImpl.CloneOptions GetCloneOptions(
            ICmdNotifier notifier,
            CommandLineArguments cla)
        {
            string[] validOptions = new string[]
            {
                "--trmode",
                "--trtable",
                "--package",
                "--authmode",
                "--authdata",
                "--authfile",
                "--user",
                "--password"
            };

            string errorMessage;
            // Only the options in this list are checked. When the check fails, its message is
            // reported and no options object is built.
            if (!CheckCommandOptions.Check(cla, validOptions, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return null;
            }

            var result = new ReplicationCmdImpl.CloneOptions();
            // The first positional argument must be the source repository; without it the command
            // stops with a specific error and a blank line.
            result.SourceRepository = cla.ReadArgument();

            if (result.SourceRepository == null)
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ErrorCloneSourceRepoNotSpecified));
                notifier.NotifyMessage(string.Empty);
                return null;
            }

            // An optional second positional argument is the destination. It cannot be combined
            // with --package, so giving both is rejected below.
            result.DestinationSpec = cla.ReadArgument();
            result.PackagePath = cla["--package"];

            if (result.DestinationSpec != null
                && result.PackagePath != null)
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ErrorClonePackageNotValid));
                notifier.NotifyMessage(string.Empty);
                return null;
            }

            // The translation mode and table are converted from their raw option strings by
            // SEIDTranslator, while the authentication and user values are copied as given.
            result.TranslationMode = SEIDTranslator.GetTranslationMode(
                cla["--trmode"]);
            result.TranslationTable = SEIDTranslator.GetTranslationTable(
                cla["--trtable"]);

            result.AuthMode = cla["--authmode"];
            result.AuthData = cla["--authdata"];
            result.AuthFile = cla["--authfile"];
            result.User = cla["--user"];
            result.Password = cla["--password"];

            return result;
        }
    }
}
