/*
 * Fills in text-file diff and merge tools when the loaded configuration lacks them, by adding one
 * entry that matches every extension and runs a fixed command line. Each Fill method checks the
 * current array first. If that array is null, or ConfigurationHasMergeTool or
 * ConfigurationHasDiffTool reports no text tool, it calls the matching Set method. That method
 * takes the list returned by the GetArrayListFrom helper, appends the default and writes the list
 * back to mConfigData as the new array.
 */
namespace Codice.Client.Common
{
    public class GtkDiffMergeToolConfig : DiffMergeToolConfig
    {
        protected override void FillMergeToolsConfig()
        {
            // Both checks must pass to keep the configuration as it is; a null array or a missing
            // text tool each lead to adding the default.
            if (mConfigData.MergeTools != null && ConfigurationHasMergeTool(
                Codice.CM.Common.EnumRevisionType.enTextFile))
            {
                return;
            }

            SetTextMergeTool();
        }

        protected override void FillDiffToolsConfig()
        {
            if (mConfigData.DiffTools != null && ConfigurationHasDiffTool(
                Codice.CM.Common.EnumRevisionType.enTextFile))
            {
                return;
            }

            SetTextDiffTool();
        }

        void SetTextMergeTool()
        {
            System.Collections.Generic.List<MergeToolData> list =
                GetArrayListFromConfigMergeTools();

            // The entry matches any extension and is typed as text, with one command.
            MergeToolData mergeTool = new MergeToolData();
            mergeTool.FileExtensions = "*";
            mergeTool.FileType = Codice.CM.Common.EnumRevisionType.enTextFile;
            mergeTool.Tools = new string[1];
            mergeTool.Tools[0] = DEFAULT_GTK_TXT_MERGE_TOOL;

            list.Add(mergeTool);
            mConfigData.MergeTools = list.ToArray();
        }

        void SetTextDiffTool()
        {
            System.Collections.Generic.List<DiffToolData> list = GetArrayListFromConfigDiffTools();

            DiffToolData diffTool = new DiffToolData();
            diffTool.FileExtensions = "*";
            diffTool.FileType = Codice.CM.Common.EnumRevisionType.enTextFile;
            diffTool.Tools = new string[1];
            diffTool.Tools[0] = DEFAULT_GTK_TXT_DIFF_TOOL;

            list.Add(diffTool);
            mConfigData.DiffTools = list.ToArray();
        }

        const string DEFAULT_GTK_TXT_MERGE_TOOL = "gtkmergetool -b=\"@basefile\" -bn=\"@basesymbolic\" -bh=\"@basehash\" -s=\"@sourcefile\" -sn=\"@sourcesymbolic\" -sh=\"@sourcehash\" -d=\"@destinationfile\" -dh=\"@destinationhash\" -a -r=\"@output\" -t=\"@filetype\" -i=\"@comparationmethod\" -e=\"@fileencoding\" -m=\"@mergetype\" -re=\"@resultencoding\" --progress=\"@progress\" --extrainfofile=\"@extrainfofile\"";
        const string DEFAULT_GTK_TXT_DIFF_TOOL = "gtkmergetool -s=\"@sourcefile\" -sn=\"@sourcesymbolic\" -d=\"@destinationfile\" -dn=\"@destinationsymbolic\" -t=\"@filetype\" -i=\"@comparationmethod\" -e=\"@fileencoding\"";
    }
}
