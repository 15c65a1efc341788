/*
 * Runs the apply-local command. It validates the options and takes the workspace from the first
 * given path, or from the current workspace when no path is given. It then runs
 * ApplyLocalChangesCmdImpl and prints either the blocking dependencies or the applied changes
 * through ApplyChangesPrinter. The internal ApplyChanges overloads let other callers run the same
 * apply step; they print only when dependencies block it and return false in that case.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.Client.Common.FsNodeReaders;

namespace Codice.Client.BaseCommands
{
    public class ApplyLocalChangesCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_APPLYLOCAL");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_APPLYLOCAL");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_APPLYLOCAL");
        }

        /// <summary>
        /// Exit code 1 means either invalid options or unresolved dependencies, and nothing is
        /// applied in the second case. Exit code 0 means changes were applied or there was nothing
        /// to apply.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            if (!CheckCommandOptions.Check(cla, GetOptions(), out string error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            List<string> paths = CommandLinePaths.ReadAndFilterPaths(cla, false);

            WorkspaceInfo wkInfo;
            // With no paths, the whole workspace is targeted by adding its root path; with several
            // paths, only the first one decides the workspace.
            if (paths.Count == 0)
            {
                wkInfo = GetCurrentWorkspace(true);
                paths.Add(wkInfo.ClientPath);
            }
            else
            {
                wkInfo = GetWorkspaceFromPath(paths[0]);
            }

            ReadMachineReadableOptions(cla);

            ApplyLocalChangesOptions options = ParseOptions(cla);

            ApplyLocalChangesCmdImpl impl = new ApplyLocalChangesCmdImpl(wkInfo, notifier);

            ApplyLocalChangesResult result = impl.ApplyLocalChanges(paths, options);

            ApplyChangesPrinter printer = new ApplyChangesPrinter(wkInfo, notifier);

            if (result.Dependencies != null && result.Dependencies.Count > 0)
            {
                printer.PrintDependencies(result.Dependencies, options.Operation);
                return 1;
            }

            printer.PrintChanges(result.AppliedChanges);

            return 0;
        }

        /// <summary>
        /// GetApplyLocalChangesOptions yields either no types or the default set, and an empty set
        /// is replaced by the default here. So this command always asks for deletions, content
        /// changes and local moves, and never for private items.
        /// </summary>
        static ApplyLocalChangesOptions ParseOptions(CommandLineArguments cla)
        {
            ApplyLocalChangesOptions options = GetApplyLocalChangesOptions(cla);

            if (ChangeTypesOperator.IsEmpty(options.TypesToApply))
                options.TypesToApply = DEFAULT_TYPES_TO_APPLY;

            // This must be set here because GetApplyLocalChangesOptions leaves Operation at its
            // default value, and the impl picks its dependency checker from it.
            options.Operation = DependenciesOperation.ApplyLocalChanges;
            return options;
        }

        /// <summary>
        /// These are the accepted option names; CheckCommandOptions checks them before any work
        /// starts.
        /// </summary>
        static List<string> GetOptions()
        {
            List<string> options = new List<string>();
            KnownCommandOptions.ApplyLocalChanges.Add(options);
            KnownCommandOptions.MachineReadable.Add(options);
            return options;
        }

        internal static ApplyLocalChangesOptions GetApplyLocalChangesOptions(
            CommandLineArguments cla)
        {
            ApplyLocalChangesOptions options = new ApplyLocalChangesOptions();
            // --dependencies lets dependent changes be pulled in and applied instead of stopping
            // the operation.
            options.bIncludeDependencies = !(cla["--dependencies"] == null);
            options.MatchingOptions = BuildMovedMatchingOptions.FromCla(cla);
            options.TypesToApply = ChangeTypes.None;

            if ((cla["-a"] != null) || (cla["--all"] != null))
                options.TypesToApply |= DEFAULT_TYPES_TO_APPLY;

            return options;
        }

        /// <summary>
        /// These overloads discard the outputs they do not expose and delegate to the full version.
        /// </summary>
        internal static bool ApplyChanges(
            WorkspaceInfo wkInfo,
            List<string> paths,
            ApplyLocalChangesOptions options,
            ICmdNotifier notifier)
        {
            return ApplyChanges(wkInfo, paths, options, notifier, out List<string> _, out List<ItemError> _);
        }

        internal static bool ApplyChanges(
            WorkspaceInfo wkInfo,
            List<string> paths,
            ApplyLocalChangesOptions options,
            ICmdNotifier notifier,
            out List<string> skippedLocks)
        {
            return ApplyChanges(wkInfo, paths, options, notifier, out skippedLocks, out List<ItemError> _);
        }

        /// <summary>
        /// skippedLocks and ignoredErrors are assigned before the dependency check, so they are set
        /// in both outcomes. They can be null when dependencies block or when nothing was selected.
        /// </summary>
        internal static bool ApplyChanges(
            WorkspaceInfo wkInfo,
            List<string> paths,
            ApplyLocalChangesOptions options,
            ICmdNotifier notifier,
            out List<string> skippedLocks,
            out List<ItemError> ignoredErrors)
        {
            ApplyLocalChangesCmdImpl impl = new ApplyLocalChangesCmdImpl(wkInfo, notifier);

            ApplyLocalChangesResult result = impl.ApplyLocalChanges(paths, options);

            skippedLocks = result.SkippedLocks;
            ignoredErrors = result.IgnoredErrors;

            if (result.Dependencies != null && result.Dependencies.Count > 0)
            {
                ApplyChangesPrinter printer = new ApplyChangesPrinter(wkInfo, notifier);
                printer.PrintDependencies(result.Dependencies, options.Operation);
                return false;
            }

            // Extends the caller's own paths list in place with applied paths that are not already
            // covered by it.
            impl.AddNotIncludedPaths(result.AppliedPaths, paths);
            return true;
        }

        /// <summary>
        /// Private is not in this set, so private items are applied only when a caller adds that
        /// flag itself.
        /// </summary>
        const ChangeTypes DEFAULT_TYPES_TO_APPLY = ChangeTypes.LocallyDeleted | ChangeTypes.Changed | ChangeTypes.LocallyMoved;
    }
}
