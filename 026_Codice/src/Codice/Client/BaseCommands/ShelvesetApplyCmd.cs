/*
 * Applies a shelve to the current workspace. The first free argument is the shelve spec and any
 * further ones limit the paths applied. --mount picks the mount point, and --preview asks for a
 * preview only. Merge resolution starts in forced mode and is then adjusted by the merge encoding
 * and comparison options, before Shelveset.Apply does the work.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.BaseCommands.Merge;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ShelvesetApplyCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHELVESET_APPLY");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHELVESET_APPLY");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHELVESET_APPLY");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            if (!CheckCommandOptions.Check(cla, GetOptions(), out string errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return (int)BaseCommandsExitCode.Error;
            }

            // The shelve spec must be the first free argument. A missing or empty one shows the
            // usage text.
            string shelveSpecString = cla.ReadArgument();

            if (string.IsNullOrEmpty(shelveSpecString))
            {
                notifier.NotifyError(GetUsage(cla));
                return (int)BaseCommandsExitCode.Error;
            }

            return ApplyShelveset(shelveSpecString, cla);
        }

        internal int ApplyShelveset(
            string shelveSpecString, CommandLineArguments cla)
        {
            // The spec has already been read off the arguments, so GetPathsToApply only collects
            // the arguments after it.
            return Shelveset.Apply(GetCurrentWorkspace(true),
                shelveSpecString,
                GetCurrentRepository(),
                GetMergeResolutionOptions(cla),
                cla["--mount"],
                cla["--preview"] != null,
                GetPathsToApply(cla),
                this);
        }

        /// <summary>
        /// Reads every remaining free argument as a path. With none, an empty list is passed on.
        /// </summary>
        static List<string> GetPathsToApply(CommandLineArguments cla)
        {
            List<string> pathsToApply = new List<string>();

            string path;
            while((path = cla.ReadArgument()) != null)
                pathsToApply.Add(path);

            return pathsToApply;
        }

        /// <summary>
        /// The accepted options are --preview and --mount, plus whatever names the encoding and
        /// comparison groups add to the list.
        /// </summary>
        static List<string> GetOptions()
        {
            List<string> options = new List<string>{ "--preview", "--mount" };
            KnownCommandOptions.MergeEncoding.Add(options);
            KnownCommandOptions.MergeComparison.Add(options);
            return options;
        }

        static MergeResolutionOptions GetMergeResolutionOptions(CommandLineArguments cla)
        {
            // Starts from forced resolution with merge contributors, and both booleans are false.
            // The encoding and comparison options below may then change these defaults.
            MergeResolutionOptions resolutionOptions = new MergeResolutionOptions(
                "forced",
                MergeContributorType.MergeContributors,
                false,
                false);

            KnownCommandOptions.MergeEncoding.Read(resolutionOptions, cla);

            resolutionOptions.ComparisonMethod = KnownCommandOptions.MergeComparison.Read(cla);
            return resolutionOptions;
        }
    }
}
