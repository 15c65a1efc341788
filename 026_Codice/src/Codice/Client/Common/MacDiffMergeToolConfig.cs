/*
 * Adds default text-file diff and merge tools when the loaded configuration lacks them. The Fill
 * methods keep the current arrays only when they are non-null and ConfigurationHasMergeTool or
 * ConfigurationHasDiffTool finds a text tool. Otherwise the Set methods take the list from the
 * GetArrayListFrom helper, append an entry that matches every extension ("*") and is typed as
 * text, and store the list back in mConfigData.
 */
namespace Codice.Client.Common
{
    public class MacDiffMergeToolConfig : DiffMergeToolConfig
    {
        protected override void FillMergeToolsConfig()
        {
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

        /// <summary>
        /// Appends to the existing entries rather than replacing them, so user-defined tools for
        /// other file types are kept.
        /// </summary>
        void SetTextMergeTool()
        {
            System.Collections.Generic.List<MergeToolData> list =
                GetArrayListFromConfigMergeTools();

            MergeToolData mergeTool = new MergeToolData();
            mergeTool.FileExtensions = "*";
            mergeTool.FileType = Codice.CM.Common.EnumRevisionType.enTextFile;
            mergeTool.Tools = new string[1];
            mergeTool.Tools[0] = DEFAULT_MACOS_TXT_MERGE_TOOL;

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
            diffTool.Tools[0] = DEFAULT_MACOS_TXT_DIFF_TOOL;

            list.Add(diffTool);
            mConfigData.DiffTools = list.ToArray();
        }

        /// <summary>
        /// Both commands start with an absolute path, so the tool runs only from that location and
        /// is never looked up on the PATH.
        /// </summary>
        const string DEFAULT_MACOS_TXT_MERGE_TOOL = "/usr/local/bin/macmergetool -b=\"@basefile\" -bn=\"@basesymbolic\" -bh=\"@basehash\" -s=\"@sourcefile\" -sn=\"@sourcesymbolic\" -sh=\"@sourcehash\" -d=\"@destinationfile\" -dn=\"@destinationsymbolic\" -dh=\"@destinationhash\" -a -r=\"@output\" -t=\"@filetype\" -i=\"@comparationmethod\" -e=\"@fileencoding\" -m=\"@mergetype\" -re=\"@resultencoding\" --progress=\"@progress\" --extrainfofile=\"@extrainfofile\"";
        const string DEFAULT_MACOS_TXT_DIFF_TOOL = "/usr/local/bin/macmergetool -s=\"@sourcefile\" -sn=\"@sourcesymbolic\" -d=\"@destinationfile\" -dn=\"@destinationsymbolic\" -t=\"@filetype\" -i=\"@comparationmethod\" -e=\"@fileencoding\"";
    }
}
