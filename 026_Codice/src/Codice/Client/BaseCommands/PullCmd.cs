/*
 * Implements the pull command, which reads its positional arguments and options into replication
 * options and hands them, with the current repository, to ReplicationCmdImpl. Positional arguments
 * are an optional "hydrate" keyword, the source branch and the destination repository. With a
 * package path, the first positional argument is taken as the destination instead of the source.
 * Any validation failure returns null, which Execute turns into a usage message and exit code 1.
 */
using System;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Replication;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    class PullCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_PULL");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_PULL");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_PULL");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            ReplicationCmdImpl.ReplicationOptions options = GetPullOptions(notifier, cla);
            if (options == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            ReplicationCmdImpl pullImpl = new ReplicationCmdImpl(notifier, this);

            // The return value of Replicate becomes the command's exit code.
            return pullImpl.Replicate(
                GetCurrentRepository(), options, IsOutputRedirected);
        }

        static ReplicationCmdImpl.ReplicationOptions GetPullOptions(ICmdNotifier notifier, CommandLineArguments cla)
        {
            string error;
            if (!CheckCommandOptions.Check(cla, new string[]
            {
                "--package", "--trmode", "--trtable",
                "--authmode", "--authdata", "--authfile", "--user", "--password",
                "--nodata", "--preview",
            }, out error))
            {
                notifier.NotifyError(error);
                return null;
            }

            ReplicationCmdImpl.ReplicationOptions options =
                new ReplicationCmdImpl.ReplicationOptions();
                options.Operation = ReplicationCmdImpl.Operation.Pull;
                options.FetchOptions = FetchOptions.None;

            // When the first positional argument is the word "hydrate", it only adds the Hydrate
            // flag, and the source branch is read from the next argument.
            options.SourceBranch = cla.ReadArgument();

            if (options.SourceBranch == "hydrate")
            {
                options.FetchOptions |= FetchOptions.Hydrate;
                options.SourceBranch = cla.ReadArgument();
            }

            options.DestinationRepository = cla.ReadArgument();

            options.PackagePath = cla["--package"];

            options.TranslationMode =
                SEIDTranslator.GetTranslationMode(cla["--trmode"]);
            options.TranslationTable =
                SEIDTranslator.GetTranslationTable(cla["--trtable"]);

            if (cla["--nodata"] != null)
                options.FetchOptions |= FetchOptions.NoData;

            options.IsPreview = (cla["--preview"] != null);

            options.AuthMode = cla["--authmode"];
            options.AuthData = cla["--authdata"];
            options.AuthFile = cla["--authfile"];
            options.User = cla["--user"];
            options.Password = cla["--password"];

            // With no source argument at all, a missing destination is also reported, followed by
            // a blank line.
            if (options.SourceBranch == null)
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ErrorReplicateSourceBranchNotSpecified));
                    
                    if (options.DestinationRepository == null)
                    {
                        notifier.NotifyError(BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.ErrorReplicateDestinationRepoNotSpecified));
                    }
                    notifier.NotifyMessage(String.Empty);
                return null;
            }

            // Checked before the hydrate shortcut so hydrate requests are validated too.
            if (!AreNoDataOptionsValid(options))
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ErrorPullNodataNotValid));
                notifier.NotifyMessage(String.Empty);
                return null;
            }

            // A hydrate request returns here without the package or destination checks, so its
            // destination repository may still be null.
            if (options.IsHydrate)
                return options;

            // If DestRepo == null and PackagePath != null
            // it means that the user wants to receive the replica 
            // in the same repo where it was pushed
            if (!String.IsNullOrEmpty(options.PackagePath))
            {
                options.DestinationRepository = options.SourceBranch;
                options.SourceBranch = null;
                return options;
            }

            // Without a package, a destination repository must be given as the second positional
            // argument.
            if (options.DestinationRepository == null)
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ErrorReplicatePackageNotSpecified));
                notifier.NotifyMessage(String.Empty);
                return null;
            }

            return options;
        }

        /// <summary>
        /// Valid when neither no-data nor hydrate is requested, or when exactly one of them is
        /// requested and no package path is given. Both together, or either one with a package, is
        /// rejected.
        /// </summary>
        static bool AreNoDataOptionsValid(ReplicationCmdImpl.ReplicationOptions options)
        {
            if (!options.IsNoData && !options.IsHydrate)
                return true;

            return options.IsNoData != options.IsHydrate &&
                string.IsNullOrEmpty(options.PackagePath);
        }
    }
}
