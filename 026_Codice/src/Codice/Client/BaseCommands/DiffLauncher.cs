/*
 * Launches a diff between two revisions or two directories by handing their files to an external
 * tool. Directory diffs become text diffs first: each side's child names are written one per line
 * to a new temporary .txt file, and that file replaces the member's path. The command comes from
 * the DiffInfo, with the "$internal_tool" placeholder swapped for a mergetool or binmergetool
 * command line, unless the client config picks the spreadsheet comparer for the left file.
 * Temporary files are deleted afterwards only when a dialog was requested.
 */
using System;
using System.IO;
using System.Text;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class DiffLauncher
    {
        public static void LaunchDirectoryDiff(
            DiffInfo info, IToolLauncher xDiffLauncher, bool bShowDialog)
        {
            // Forcing the text type makes the internal-tool placeholder resolve to mergetool
            // rather than binmergetool, which fits the generated plain-text listings.
            info.Type = EnumRevisionType.enTextFile;

            FillDirectoryInfo(info.Left);
            FillDirectoryInfo(info.Right);

            LaunchFileDiff(info, xDiffLauncher, bShowDialog);
        }

        public static void LaunchFileDiff(DiffInfo info, IToolLauncher xDiffLauncher,
            bool bShowDialog)
        {
            SetDefaultDiffToolIfInternalIsConfigured(info);

            RunDiffTool(info, xDiffLauncher, bShowDialog);

            // When no dialog is requested the method returns here, so both sides' files stay on
            // disk.
            if (!bShowDialog)
                return;

            DeleteTmpFileIfExists(info.Left);
            DeleteTmpFileIfExists(info.Right);
        }

        static void FillDirectoryInfo(DiffMember diffMember)
        {
            diffMember.file = BaseServices.GetTmpFilePathWithExtension(".txt");
            // An empty children array produces an empty listing file.
            File.WriteAllText(diffMember.file, GenerateDirectoryContent(diffMember.children));
        }

        static string GenerateDirectoryContent(ChildItem[] children)
        {
            StringBuilder result = new StringBuilder();
            foreach (ChildItem item in children)
            {
                result.AppendLine(item.Name);
            }
            return result.ToString();
        }

        static void SetDefaultDiffToolIfInternalIsConfigured(DiffInfo info)
        {
            // Any other configured tool string is kept as it is and run with the merge variables.
            if (info.Tool != "$internal_tool")
                return;

            // Setting default diff values as diff tool
            if (info.Type == EnumRevisionType.enTextFile)
            {
                info.Tool = "mergetool -s=\"@sourcefile\" -sn=\"@sourcesymbolic\" -d=\"@destinationfile\" -dn=\"@destinationsymbolic\" -t=\"@filetype\" -i=\"@comparationmethod\" -e=\"@fileencoding\"";
            }
            else
                info.Tool = "binmergetool -s=\"@sourcefile\" -sn=\"@sourcesymbolic\" -d=\"@destinationfile\" -dn=\"@destinationsymbolic\" -a -t=\"@filetype\" -i=\"@comparationmethod\" -e=\"@fileencoding\"";
        }

        static void RunDiffTool(DiffInfo info, IToolLauncher xDiffLauncher,
            bool bShowDialog)
        {
            // Whether to use the spreadsheet comparer depends on the configured diff tools, the
            // revision type and only the left side's file.
            if (SpreadsheetCompare.ShouldUseDefaultXlsxTool(
                ClientConfig.Get().GetClientConfigData().DiffTools,
                info.Type,
                info.Left.file))
            {
                RunExcelDiffTool(info);
                return;
            }

            RunFileDiffTool(info, xDiffLauncher, bShowDialog);
        }

        static void RunExcelDiffTool(DiffInfo info)
        {
            string stdOut = string.Empty;
            string compareTool = string.Empty;

            try
            {
                compareTool = GetSpreadsheetCompare.Command(info.Left.file, info.Right.file, ref stdOut);
                ExternalToolExec.ExecuteTool(compareTool, null, null, false, false, null);
            }
            catch (Exception)
            {
                // If building the command threw, compareTool is still empty, so the exception then
                // carries an empty command.
                throw new CmClientException("SPREADSHEETCOMPARE_FAILED", compareTool);
            }
        }

        static void RunFileDiffTool(
            DiffInfo info, IToolLauncher xDiffLauncher, bool showDialog)
        {
            MergeVariables variables = new MergeVariables();
            variables.AddPair(MergeVariables.SOURCE, info.Left.file);
            variables.AddPair(MergeVariables.DESTINATION, info.Right.file);
            variables.AddPair(MergeVariables.SOURCESYMBOLIC, info.Left.symbolicName);
            variables.AddPair(MergeVariables.DESTINATIONSYMBOLIC, info.Right.symbolicName);
            // The file type variable is always "text", even when binmergetool was chosen for a
            // non-text revision.
            variables.AddPair(MergeVariables.FILETYPE, "text");
            variables.AddPair(MergeVariables.COMPARATIONMETHOD, info.ComparisonMethod);
            variables.AddPair(MergeVariables.DEFAULTENCODING, info.TextEncoding);

            try
            {
                ExternalToolExec.ExecuteTool(info.Tool, null, variables, showDialog, false, xDiffLauncher);
            }
            catch (Exception)
            {
                throw new CmClientException("DIFFTOOLS_UNCORRECT_DEFINED", info.Tool);
            }
        }

        static void DeleteTmpFileIfExists(DiffMember diffMember)
        {
            // Files of private or local members are kept, but empty revisions are always deleted,
            // so a member that meets both conditions gets DeleteTmpFile called twice.
            if (!diffMember.IsPrivate() && !diffMember.IsLocal())
                BaseServices.DeleteTmpFile(diffMember.file);

            if (diffMember.IsEmptyRevision)
                BaseServices.DeleteTmpFile(diffMember.file);
        }
    }
}
