/*
 * Console command that prints every known workspace, one line each. Each line uses either a
 * --format template or a default layout: the spec padded to the longest spec, then the path.
 * Template keywords in braces are rewritten into numbered placeholders. Those placeholders are
 * filled with name, machine, path, id and spec in that order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class WorkspaceListCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE_LIST");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE_LIST");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE_LIST");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            List<string> knownOptions = new List<string>()
                {
                    "--format"
                };

            // Adds the machine-readable output options to the accepted list, so the check below
            // lets them through.
            KnownCommandOptions.MachineReadable.Add(knownOptions);

            string error;
            if (!CheckCommandOptions.Check(cla, knownOptions, out error))
            {
                cmdNotifier.NotifyError(error);
                return 1;
            }

            ReadMachineReadableOptions(cla);

            IWorkspaceHandler wkHandler =
                CmConnection.Get().GetWorkspaceHandler();

            WorkspaceInfo[] wkOutputList = wkHandler.GetWorkspaceList();

            bool bShowDefaultHeader = false;
            string wkOutputFormat = cla["--format"];

            // The default template depends on the data. If the longest spec is 12 characters,
            // DEFAULT_FORMAT becomes "{4,-12} {2}", so the spec is left-aligned in 12 columns and
            // followed by the path.
            if (wkOutputFormat == null)
            {
                bShowDefaultHeader = true;
                wkOutputFormat = string.Format(DEFAULT_FORMAT, GetMaxWkNameLength(wkOutputList));
            }

            // A null list prints the "no workspaces" message only in default mode, and still exits
            // with 0. An empty array prints nothing.
            if (wkOutputList == null)
            {
                if (bShowDefaultHeader)
                {
                    cmdNotifier.NotifyRawError(
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdMessageNoworkspacesfound));
                }
                return 0;
            }

            foreach (WorkspaceInfo wkInfo in wkOutputList)
            {
                // Null entries are skipped here and in GetMaxWkNameLength.
                if (wkInfo == null)
                    continue;

                string format = TranslateWorkspaceFormat(wkOutputFormat);

                // Placeholders 0 to 4 are name, machine, path, id and spec. The values after the
                // format call are passed to NotifyRawMessage alongside the text.
                cmdNotifier.NotifyRawMessage(
                    string.Format(format, wkInfo.Name, wkInfo.ClientMachine,
                    wkInfo.ClientPath, wkInfo.Id, GetWkSpec(wkInfo)),
                    wkInfo.Name, wkInfo.ClientPath, wkInfo.ClientMachine, wkInfo.Id);
            }

            return 0;
        }

        string GetWkSpec(WorkspaceInfo wkInfo)
        {
            return string.Format("{0}@{1}", wkInfo.Name, wkInfo.ClientMachine);
        }

        /// <summary>
        /// Measures the spec, not the name, because the default layout pads the spec column.
        /// Returns 0 for a null list or one holding only nulls.
        /// </summary>
        int GetMaxWkNameLength(WorkspaceInfo[] list)
        {
            if (list == null)
                return 0;

            int max = 0;

            foreach (WorkspaceInfo wkInfo in list)
            {
                if (wkInfo == null)
                    continue;

                max = Math.Max(max, GetWkSpec(wkInfo).Length);
            }

            return max;
        }

        /// <summary>
        /// Replaces only the "{" plus keyword, leaving the rest of the placeholder, so alignment
        /// suffixes survive. For example, "{wkname,-20}{tab}{path}" becomes "{0,-20}", a tab, then
        /// "{2}". Any other brace text is left as is and makes string.Format throw.
        /// </summary>
        string TranslateWorkspaceFormat(string repFormat)
        {
            if (string.IsNullOrEmpty(repFormat))
                return string.Empty;

            return repFormat
                .Replace("{" + TAB_KEYWORD + "}", "\t")
                .Replace("{" + NEW_LINE_KEYWORD + "}", Environment.NewLine)
                .Replace("{" + WK_NAME_KEYWORD, "{0")
                .Replace("{" + CLIENT_MACHINE_KEYWORD, "{1")
                .Replace("{" + CLIENT_PATH_KEYWORD, "{2")
                .Replace("{" + WK_ID_KEYWORD, "{3")
                .Replace("{" + WK_SPEC_KEYWORD, "{4");
        }

        /// <summary>
        /// Doubled braces survive the width substitution as single braces.
        /// </summary>
        const string DEFAULT_FORMAT = "{{4,-{0}}} {{2}}";
        const string TAB_KEYWORD = "tab";
        const string NEW_LINE_KEYWORD = "newline";
        const string WK_NAME_KEYWORD = "wkname";
        const string CLIENT_MACHINE_KEYWORD = "machine";
        const string CLIENT_PATH_KEYWORD = "path";
        const string WK_ID_KEYWORD = "wkid";
        const string WK_SPEC_KEYWORD = "wkspec";
    }
}
