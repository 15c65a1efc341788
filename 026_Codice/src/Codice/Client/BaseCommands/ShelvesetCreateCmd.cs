/*
 * Creates a shelve from the workspace's pending changes. Paths come from the free arguments; with
 * none, the whole workspace root is shelved with the Full flag. Local changes may first be applied
 * through ApplyLocalChangesCmd, which can change the path list. Shelveset.Create then runs the
 * shelve, and --summaryformat reduces its output to the new shelve spec.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.Client.Commands;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ShelvesetCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHELVESET_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHELVESET_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHELVESET_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            if (!CheckCommandOptions.Check(cla, GetOptions(), out string errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return (int)BaseCommandsExitCode.Error;
            }

            return CreateShelveset(cla);
        }

        internal int CreateShelveset(CommandLineArguments cla)
        {
            CheckinParams ciParams = BuildShelveParams(cla);

            // The workspace is taken from the first path, which always exists because the builder
            // falls back to the workspace root.
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(
                ciParams.paths[0]);

            // Local changes must be applied before the shelve runs, so the shelve sees them and
            // uses any paths they changed.
            if (!ApplyLocalChanges(ciParams, cla, wkInfo))
                return (int)BaseCommandsExitCode.Error;

            Shelveset.Create(ciParams, this, 
                cla["--summaryformat"] != null);

            return (int)BaseCommandsExitCode.Success;
        }

        private CheckinParams BuildShelveParams(CommandLineArguments cla)
        {
            CheckinParams info = new CheckinParams();
            info.comment = GetComment(cla);
            // Shelves are always built with the Shelve and Recurse flags, and with
            // DateTime.MinValue as their time.
            info.time = DateTime.MinValue;

            info.flags = CheckinFlags.Shelve;
            info.flags |= CheckinFlags.Recurse;

            List<string> paths = CommandLinePaths.ReadAndFilterPaths(cla, false);

            if (paths.Count > 0)
            {
                info.paths = paths.ToArray();
                return info;
            }

            // Full is set only when no paths were given, and then the path is the current
            // workspace's client path.
            info.flags |= CheckinFlags.Full;

            WorkspaceInfo wkInfo = GetCurrentWorkspace(true);
            info.paths = new string[] { wkInfo.ClientPath };
            return info;
        }

        private bool ApplyLocalChanges(
            CheckinParams ciParams,
            CommandLineArguments cla,
            WorkspaceInfo wkInfo)
        {
            ApplyLocalChangesOptions options = ApplyLocalChangesCmd.GetApplyLocalChangesOptions(cla);
            options.Operation = DependenciesOperation.Shelve;

            // When no change types were requested, this step is skipped and the paths stay
            // unchanged.
            if (ChangeTypesOperator.IsEmpty(options.TypesToApply))
                return true;

            // The paths are copied into a list because ApplyChanges can change it. On success the
            // shelve uses the changed list; on failure the paths stay as they were and creation
            // stops.
            List<string> paths = new List<string>(ciParams.paths);

            if (!ApplyLocalChangesCmd.ApplyChanges(wkInfo, paths, options, this))
                return false;

            ciParams.paths = paths.ToArray();
            return true;
        }

        static List<string> GetOptions()
        {
            List<string> options = new List<string> { "--summaryformat" };

            KnownCommandOptions.ApplyLocalChanges.Add(options);

            return options;
        }
    }
}
