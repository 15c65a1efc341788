/*
 * Builds and validates push options from the command line and hands them to ReplicationCmdImpl,
 * which runs the replication against the current repository. GetPushOptions reports the specific
 * error and returns null for every invalid combination. Execute then adds the usage text and
 * returns exit code 1. A push needs a source branch and either a destination repository or a
 * package path.
 */
using Codice.Client.BaseCommands.Replication;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class PushCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PUSH");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PUSH");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PUSH");
        }

        /// <summary>
        /// Returns 1 on invalid arguments. Otherwise the exit code comes from Replicate, which is
        /// also told whether output is redirected.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            Codice.Client.Commands.ICmdNotifier notifier = this;

            ReplicationCmdImpl.ReplicationOptions options = GetPushOptions(notifier, cla);

            if (options == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            var push = new ReplicationCmdImpl(notifier, this);

            return push.Replicate(BaseConsoleCmd.GetCurrentRepository(), options, IsOutputRedirected);
        }

        static ReplicationCmdImpl.ReplicationOptions GetPushOptions(
            Codice.Client.Commands.ICmdNotifier notifier, CommandLineArguments cla)
        {
            // Only these flags are accepted. Any other flag makes Check fail, and its message is
            // reported.
            string[] aOptions = new string[] {
                "--package", "--noacl", "--trmode", "--trtable",
                "--authmode", "--authdata", "--authfile", "--user", "--password",
                "--preview" };

            string sError;
            if (!CheckCommandOptions.Check(cla, aOptions, out sError))
            {
                notifier.NotifyError(sError);
                return null;
            }

            ReplicationCmdImpl.ReplicationOptions options
                = new ReplicationCmdImpl.ReplicationOptions();

            // Push never adds the Hydrate fetch flag here. FetchOptions ends as None, or as
            // FetchAcls unless --noacl is given.
            options.Operation = ReplicationCmdImpl.Operation.Push;
            options.FetchOptions = FetchOptions.None;
            // The first positional argument is the source branch. The literal keyword hydrate,
            // which replicate accepts in this position, is rejected for push.
            options.SourceBranch = cla.ReadArgument();

            if (options.SourceBranch == "hydrate")
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ErrorPushHydrateNotValid));
                notifier.NotifyMessage(string.Empty);
                return null;
            }

            // The second positional argument is the destination repository. It may be null when a
            // package is used instead.
            options.DestinationRepository = cla.ReadArgument();
            options.PackagePath = cla["--package"];

            options.TranslationMode = SEIDTranslator.GetTranslationMode(cla["--trmode"]);
            options.TranslationTable = SEIDTranslator.GetTranslationTable(cla["--trtable"]);

            if (cla["--noacl"] == null)
                options.FetchOptions |= FetchOptions.FetchAcls;

            options.IsPreview = cla["--preview"] != null;

            options.AuthMode = cla["--authmode"];
            options.AuthData = cla["--authdata"];
            options.AuthFile = cla["--authfile"];
            options.User = cla["--user"];
            options.Password = cla["--password"];

            // With no source branch, the destination is also reported as missing when it is
            // absent, so both errors show before the blank line and usage.
            if (options.SourceBranch == null)
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ErrorReplicateSourceBranchNotSpecified));

                if (options.DestinationRepository == null)
                {
                    notifier.NotifyError(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.ErrorReplicateDestinationRepoNotSpecified));
                }

                notifier.NotifyMessage(string.Empty);
                return null;
            }

            // A hydrate request cannot be combined with a package path; IsHydrateOptionValid
            // enforces this.
            if (!IsHydrateOptionValid(options))
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ErrorPushNodataNotValid));
                notifier.NotifyMessage(string.Empty);
                return null;
            }

            // Hydrate options return here and skip the destination-or-package check below.
            if (options.IsHydrate) return options;

            // Destination can be a package or a remote database:
            if (options.DestinationRepository == null
                && string.IsNullOrEmpty(options.PackagePath))
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ErrorReplicatePackageNotSpecified));
                notifier.NotifyMessage(string.Empty);
                return null;
            }

            return options;
        }

        /// <summary>
        /// True unless hydrate is requested together with a non-empty package path.
        /// </summary>
        static bool IsHydrateOptionValid(
            ReplicationCmdImpl.ReplicationOptions options)
        {
            return !options.IsHydrate || string.IsNullOrEmpty(options.PackagePath);
        }
    }
}
