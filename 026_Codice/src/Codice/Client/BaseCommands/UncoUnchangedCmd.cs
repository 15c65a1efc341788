/*
 * Undoes checkouts of unchanged items in the workspace of the current directory, for the paths
 * given or, when none are given, with an empty path list. Paths are resolved according to the
 * --symlink flag, and cloaked ones are filtered out. The recursive and silent flags become
 * modifiers for UncoUnchangedCmdImpl, which receives this command as its notifier. mOutputFormat
 * is set in Execute and read by DoDisplayObject, so it is null until Execute has run.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class UncoUnchangedCmd : BaseConsoleCmd
    {
        protected string mOutputFormat;

        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_UNDOCHECKOUTUNCHANGED");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_UNDOCHECKOUTUNCHANGED");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_UNDOCHECKOUTUNCHANGED");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            if (!CheckCommandOptions.Check(cla, GetOptions(), out error))
            {
                notifier.NotifyError(error);
                return BaseCommandsConstants.EXIT_CODE_ERROR;
            }

            ReadMachineReadableOptions(cla);
            // The format arguments are message then code, in the same order that DoDisplayObject
            // passes them.
            mOutputFormat = FormatString.GetInfoFormatString(cla["--format"],
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdUncheckedOut),
                new object[]{"message", "code"});

            bool isSymlink = cla["--symlink"] != null;

            List<string> paths = new List<string>();
            string path;
            bool hasPathArgs = false;

            PathResolver pathResolver = new PathResolver();
            CloakedFilesFilter cloakedFilter = new CloakedFilesFilter(
                GlobalConfig.Instance, true);

            // Every argument counts as a path argument, cloaked or not. hasPathArgs is what tells
            // "no paths given" apart from "all paths cloaked".
            while ((path = cla.ReadArgument()) != null)
            {
                path = pathResolver.GetPath(path, isSymlink);
                hasPathArgs = true;

                // Cloaked paths are dropped without notice. If all are dropped, nothing is
                // undone.
                if (cloakedFilter.IsCloaked(path))
                    continue;

                paths.Add(path);
            }

            // For example, two cloaked paths return OK without touching the workspace, while no
            // path arguments at all continue with an empty list.
            if (hasPathArgs && paths.Count == 0)
                return BaseCommandsConstants.EXIT_CODE_OK;

            UncoUnchangedModifiers modifiers = UncoUnchangedModifiers.None;

            if (cla.IsRecursive())
            {
                modifiers = modifiers | UncoUnchangedModifiers.Recurse;
            }
            if (cla["--silent"] != null)
            {
                modifiers = modifiers | UncoUnchangedModifiers.Silent;
            }

            // The workspace comes from the current directory, not from the given paths.
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(CurrentDirectory.Get());

            UncoUnchangedCmdImpl uncoCmd = new UncoUnchangedCmdImpl(notifier);

            uncoCmd.UncoUnchanged(wkInfo, paths, modifiers);

            return BaseCommandsConstants.EXIT_CODE_OK;
        }

        protected override void DoDisplayObject(object obj)
        {
            // Non-string objects are ignored. A string prints as the message, with EXIT_CODE_OK as
            // the code.
            if (obj is string)
            {
                NotifyMessage(string.Format(mOutputFormat,
                    obj.ToString(), BaseCommandsConstants.EXIT_CODE_OK));
            }
        }

        /// <summary>
        /// Builds a new list on each call and passes it to KnownCommandOptions.MachineReadable.Add
        /// before returning it, so the machine-readable options that Execute reads can be part of
        /// the accepted set.
        /// </summary>
        static List<string> GetOptions()
        {
            List<string> options = new List<string>() {
                "--format",
                "--silent",
                "-R",
                "-r",
                "--recursive",
                "--symlink"};

            KnownCommandOptions.MachineReadable.Add(options);

            return options;
        }
    }
}
