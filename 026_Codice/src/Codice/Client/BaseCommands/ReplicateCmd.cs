/*
 * Parses the general replicate command into ReplicationOptions and runs ReplicationCmdImpl on the
 * current repository, covering pushes and pulls between repositories and to or from packages.
 * GetReplicateOptions returns null for any rejected combination, and Execute then prints usage and
 * returns 1. The operation comes from --package (push to a package) or --import (pull from a
 * package). With neither flag, --push selects a push and its absence a pull.
 */
using Codice.Client.BaseCommands.Replication;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class ReplicateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REPLICATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REPLICATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REPLICATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            Codice.Client.Commands.ICmdNotifier notifier = this;

            ReplicationCmdImpl.ReplicationOptions options = GetReplicateOptions(notifier, cla);

            if (options == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            var repl = new ReplicationCmdImpl(notifier, this);

            return repl.Replicate(BaseConsoleCmd.GetCurrentRepository(), options, IsOutputRedirected);
        }

        static ReplicationCmdImpl.ReplicationOptions GetReplicateOptions(
            Codice.Client.Commands.ICmdNotifier notifier, CommandLineArguments cla)
        {
            string[] aOptions = new string[] {
                "--package","--import","--changeset","--endchangeset",
                "--noacl",
                "--trmode", "--trtable",
                "--authmode", "--authdata", "--authfile", "--user", "--password",
                "--push", "--preview", "--clone", "--nodata"};

            string sError;
            if (!CheckCommandOptions.Check(cla, aOptions, out sError))
            {
                notifier.NotifyError(sError);
                return null;
            }

            ReplicationCmdImpl.ReplicationOptions options
                = new ReplicationCmdImpl.ReplicationOptions();

            options.FetchOptions = FetchOptions.None;

            options.SourceBranch = cla.ReadArgument();

            // A leading hydrate keyword sets the Hydrate flag and shifts the positional arguments,
            // so the next one becomes the source branch.
            if (options.SourceBranch == "hydrate")
            {
                options.FetchOptions |= FetchOptions.Hydrate;
                options.SourceBranch = cla.ReadArgument();
            }

            options.DestinationRepository = cla.ReadArgument();

            if (cla["--package"] != null)
            {
                options.PackagePath = cla["--package"];
                options.Operation = ReplicationCmdImpl.Operation.Push;
            }

            // --import is applied after --package, so when both are given the import path and the
            // pull operation win.
            if (cla["--import"] != null)
            {
                options.PackagePath = cla["--import"];
                options.Operation = ReplicationCmdImpl.Operation.Pull;
            }

            options.TranslationMode = SEIDTranslator.GetTranslationMode(cla["--trmode"]);
            options.TranslationTable = SEIDTranslator.GetTranslationTable(cla["--trtable"]);

            options.AuthMode = cla["--authmode"];
            options.AuthData = cla["--authdata"];
            options.AuthFile = cla["--authfile"];
            options.User = cla["--user"];
            options.Password = cla["--password"];

            // ACLs are fetched unless --noacl is present, and --nodata adds NoData to the same
            // flags.
            if (cla["--noacl"] == null)
                options.FetchOptions |= FetchOptions.FetchAcls;

            if (cla["--nodata"] != null)
                options.FetchOptions |= FetchOptions.NoData;

            options.IsClone = cla["--clone"] != null;

            options.IsPreview = cla["--preview"] != null;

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

            // With no package, --push chooses a push and its absence a pull.
            if (options.PackagePath == null)
            {
                options.Operation = cla["--push"] != null
                    ? ReplicationCmdImpl.Operation.Push
                    : ReplicationCmdImpl.Operation.Pull;
            }

            // NoData is checked only after the operation is final, because the rule depends on it.
            if (!IsFetchNoDataOptionValid(options))
            {
                notifier.NotifyError(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ErrorReplicateNodataNotValid));
                notifier.NotifyMessage(string.Empty);
                return null;
            }

            // Hydrate is rejected for a push from a package and with --preview or --clone. These
            // cases return null without a specific error, so only the usage text is shown.
            if (options.IsHydrate)
            {
                if (options.Operation == ReplicationCmdImpl.Operation.Push && options.PackagePath != null)
                {
                    // Hydrate push from a package
                    return null;
                }
                else if (options.IsPreview || options.IsClone)
                    return null;

                return options;
            }

            if (options.PackagePath != null)
            {
                if (options.Operation == ReplicationCmdImpl.Operation.Push)
                {
                    // Push to package
                    string sStartCS = cla["--changeset"];
                    // A push to a package may limit the exported changesets with --changeset and
                    // --endchangeset. long.Parse throws on non-numeric values.
                    if (sStartCS != null)
                        options.StartCset = long.Parse(sStartCS);

                    string sEndCS = cla["--endchangeset"];
                    if (sEndCS != null)
                        options.EndCset = long.Parse(sEndCS);

                    return options;
                }

                // A package import uses its one positional argument as the target repository. That
                // argument was read as the source branch, so it is moved to DestinationRepository
                // and the source is cleared.
                options.DestinationRepository = options.SourceBranch;
                options.SourceBranch = null;

                return options;
            }

            // Without a package, a destination repository is required.
            if (options.DestinationRepository == null)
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
        /// NoData is allowed only for a plain pull between repositories: not for a push, not with
        /// hydrate and not with a package path.
        /// </summary>
        static bool IsFetchNoDataOptionValid(
            ReplicationCmdImpl.ReplicationOptions options)
        {
            if (!options.IsNoData) return true;

            return (options.Operation == ReplicationCmdImpl.Operation.Pull &&
                    !options.IsHydrate &&
                    string.IsNullOrEmpty(options.PackagePath));
        }
    }
}
