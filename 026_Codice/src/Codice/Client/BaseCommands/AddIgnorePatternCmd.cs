/*
 * Adds or removes ignore patterns, writing them either for one workspace or for all workspaces.
 * The options decide the target and the mode, every free argument becomes a pattern, and
 * FilterWriter applies the list. Without --allworkspaces a workspace path must be given through
 * --workspace; the current directory is not used. Any exception is printed as a plain message and
 * returns -1.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Commands;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class AddIgnorePatternCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return string.Empty;
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ADDIGNOREPATTERN");
        }

        protected override string DoGetHelp()
        {
            return string.Empty;
        }

        public override int Execute(CommandLineArguments cla)
        {
            // Called before any argument is read, so patterns such as *.tmp keep their wildcards
            // when they are collected below.
            cla.DontExpandWildcards();

            ICmdNotifier notifier = this;

            string[] options = new string[]
            {
                "--workspace",
                "--allworkspaces",
                "--remove"
            };

            try
            {
                if (!CheckCommandOptions.Check(cla, options, out string errorMessage))
                {
                    notifier.NotifyError(errorMessage);
                    return (int)BaseCommandsExitCode.Error;
                }

                string wkPath = GetWkPath(cla);
                FilterMode filterMode = GetFilterMode(cla);
                bool bRemovePatterns = GetRemovePatterns(cla);

                WorkspaceInfo wkInfo = GetWorkspaceInfo(wkPath);

                // Workspace mode needs a workspace, and wkInfo only comes from --workspace. So a
                // call with neither --workspace nor --allworkspaces ends here with the usage text.
                if (filterMode == FilterMode.Workspace && wkInfo == null)
                {
                    notifier.NotifyError(GetUsage(cla));
                    return (int)BaseCommandsExitCode.Error;
                }

                List<string> patterns = new List<string>();

                string pattern;
                // Every free argument is a pattern, negated for --remove as the writer takes the
                // rules to drop. An empty list is still passed on to the writer.
                while((pattern = cla.ReadArgument()) != null)
                {
                    patterns.Add(bRemovePatterns ? "!" + pattern : pattern);
                }

                // In remove mode every pattern already carries the leading "!" added in the loop
                // above.
                if (bRemovePatterns)
                {
                    FilterWriter.RemovePatterns(
                        patterns.ToArray(), FilterTypes.Ignored, filterMode, wkInfo);
                    return (int)BaseCommandsExitCode.Success;
                }

                FilterWriter.AddPatterns(
                    patterns.ToArray(), FilterTypes.Ignored, filterMode, wkInfo);

                return (int)BaseCommandsExitCode.Success;
            }
            catch (Exception ex)
            {
                // The exception message goes out as a normal message and the exit value is -1, not
                // BaseCommandsExitCode.Error.
                notifier.NotifyMessage(ex.Message);
                return -1;
            }
        }

        string GetWkPath(CommandLineArguments cla)
        {
            return cla["--workspace"];
        }

        FilterMode GetFilterMode(CommandLineArguments cla)
        {
            return (cla["--allworkspaces"] == null) ?
                FilterMode.Workspace : FilterMode.AllWorkspaces;
        }

        WorkspaceInfo GetWorkspaceInfo(string wkPath)
        {
            // An absent or empty path gives null, which is accepted only in all-workspaces mode.
            return string.IsNullOrEmpty(wkPath) ? null : GetWorkspaceFromPath(wkPath);
        }

        bool GetRemovePatterns(CommandLineArguments cla)
        {
            return cla["--remove"] != null;
        }
    }
}
