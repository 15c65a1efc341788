/*
 * Builds the default command lines for the external text, semantic and binary diff and merge
 * tools, and stores them in a ClientConfigData. Each command is an executable name followed by a
 * fixed argument template made of @-prefixed tokens. SetDefaultDiffAndMergeTools fills the merge
 * tools first and the diff tools second. Each step asks the per-platform getters for three
 * commands and hands them to FillToolsConfig. On Windows it also passes a WinDiffMergeToolConfig
 * callback; on every other platform it passes null.
 */
namespace Codice.Client.Common
{
    public static class DiffMergeToolConfig
    {
        /// <summary>
        /// These hold the same strings that the getters below return when the platform is neither
        /// Mac nor Windows: plasticgui with no directory prefix.
        /// </summary>
        public static class PlasticGui
        {
            public const string DEFAULT_TXT_MERGE_TOOL =
                "plasticgui xmerge" +
                TXT_MERGE_ARGS;

            public const string DEFAULT_SEMANTIC_MERGE_TOOL =
                "plasticgui semanticmerge" +
                SEMANTIC_MERGE_ARGS;

            public const string DEFAULT_BIN_MERGE_TOOL =
                "plasticgui binmerge" +
                BIN_MERGE_ARGS;

            public const string DEFAULT_TXT_DIFF_TOOL =
                "plasticgui xmerge" +
                TXT_DIFF_ARGS;

            public const string DEFAULT_SEMANTIC_DIFF_TOOL =
                "plasticgui semanticmerge" +
                SEMANTIC_DIFF_ARGS;

            public const string DEFAULT_BIN_DIFF_TOOL =
                "plasticgui binmerge" +
                BIN_DIFF_ARGS;
        }

        /// <summary>
        /// These hold the same strings that the getters return on Windows, apart from
        /// INTERNAL_DIFF_TOOL. Windows has no semantic tool entry, which matches the null the
        /// semantic getters return there.
        /// </summary>
        public static class Windows
        {
            public const string INTERNAL_DIFF_TOOL = "$internal_tool";

            public const string DEFAULT_TXT_MERGE_TOOL = 
                "mergetool" +
                TXT_MERGE_ARGS;

            public const string DEFAULT_BIN_MERGE_TOOL = 
                "binmergetool" +
                BIN_MERGE_ARGS;

            public const string DEFAULT_TXT_DIFF_TOOL =
                "mergetool" +
                TXT_DIFF_ARGS;

            public const string DEFAULT_BIN_DIFF_TOOL =
                "binmergetool" +
                BIN_DIFF_ARGS;
        }

        /// <summary>
        /// This is the same prefix that the Mac branches of the getters write out literally, so
        /// changing this constant does not change those commands.
        /// </summary>
        public const string MACOS_BIN_PATH = "/usr/local/bin/";

        /// <summary>
        /// ClientConfigData is changed in place, merge tools first and then diff tools.
        /// </summary>
        public static void SetDefaultDiffAndMergeTools(ClientConfigData clientConfigData)
        {
            FillMergeToolsConfig(clientConfigData);
            FillDiffToolsConfig(clientConfigData);
        }

        public static MergeToolData GetDefaultBinMergeToolData()
        {
            // Turns the platform's default binary merge command into a MergeToolData without
            // needing a ClientConfigData.
            return FillToolsConfig.GetBinaryMergeToolData(GetDefaultBinMergeTool());
        }

        static void FillMergeToolsConfig(ClientConfigData clientConfigData)
        {
            // The null is cast to Action<ClientConfigData> because a method group and a bare null
            // have no common type. Without the cast the conditional expression does not compile.
            FillToolsConfig.ForMergeTools(
                clientConfigData,
                Codice.Utils.PlatformIdentifier.IsWindows() ? WinDiffMergeToolConfig.SetAllMergeTools : (System.Action<ClientConfigData>)null,
                GetDefaultTxtMergeTool(),
                GetDefaultSemanticMergeTool(),
                GetDefaultBinMergeTool());
        }

        static void FillDiffToolsConfig(ClientConfigData clientConfigData)
        {
            FillToolsConfig.ForDiffTools(
                clientConfigData,
                Codice.Utils.PlatformIdentifier.IsWindows() ? WinDiffMergeToolConfig.SetAllDiffTools : (System.Action<ClientConfigData>)null,
                GetDefaultTxtDiffTool(),
                GetDefaultSemanticDiffTool(),
                GetDefaultBinDifftool());
        }

        static string GetDefaultTxtMergeTool()
        {
            if (Codice.Utils.PlatformIdentifier.IsMac())
                return "/usr/local/bin/plasticgui xmerge" + TXT_MERGE_ARGS;

            if (Codice.Utils.PlatformIdentifier.IsWindows())
                return "mergetool" + TXT_MERGE_ARGS;

            return "plasticgui xmerge" + TXT_MERGE_ARGS;
        }

        static string GetDefaultTxtDiffTool()
        {
            if (Codice.Utils.PlatformIdentifier.IsMac())
                return "/usr/local/bin/plasticgui xmerge" + TXT_DIFF_ARGS;

            if (Codice.Utils.PlatformIdentifier.IsWindows())
                return "mergetool" + TXT_DIFF_ARGS;

            return "plasticgui xmerge" + TXT_DIFF_ARGS;
        }

        static string GetDefaultSemanticMergeTool()
        {
            if (Codice.Utils.PlatformIdentifier.IsMac())
                return "/usr/local/bin/plasticgui semanticmerge" + SEMANTIC_MERGE_ARGS;

            // Windows gets no semantic default, and this null goes straight to
            // FillToolsConfig.ForMergeTools.
            if (Codice.Utils.PlatformIdentifier.IsWindows())
                return null;

            return "plasticgui semanticmerge" + SEMANTIC_MERGE_ARGS;
        }

        static string GetDefaultSemanticDiffTool()
        {
            if (Codice.Utils.PlatformIdentifier.IsMac())
                return "/usr/local/bin/plasticgui semanticmerge" + SEMANTIC_DIFF_ARGS;

            // The diff side matches the merge side: no semantic default on Windows.
            if (Codice.Utils.PlatformIdentifier.IsWindows())
                return null;

            return "plasticgui semanticmerge" + SEMANTIC_DIFF_ARGS;
        }

        static string GetDefaultBinMergeTool()
        {
            if (Codice.Utils.PlatformIdentifier.IsMac())
                return "/usr/local/bin/plasticgui binmerge" + BIN_MERGE_ARGS;

            if (Codice.Utils.PlatformIdentifier.IsWindows())
                return "binmergetool" + BIN_MERGE_ARGS;

            return "plasticgui binmerge" + BIN_MERGE_ARGS;
        }

        /// <summary>
        /// The executable is the same as for binary merge, but it takes the shorter diff argument
        /// template.
        /// </summary>
        static string GetDefaultBinDifftool()
        {
            if (Codice.Utils.PlatformIdentifier.IsMac())
                return "/usr/local/bin/plasticgui binmerge" + BIN_DIFF_ARGS;

            if (Codice.Utils.PlatformIdentifier.IsWindows())
                return "binmergetool" + BIN_DIFF_ARGS;

            return "plasticgui binmerge" + BIN_DIFF_ARGS;
        }

        /// <summary>
        /// Each fragment starts with a space, so appending it to an executable name gives separated
        /// arguments. The merge templates pass base, source and destination files with their names
        /// and hashes, plus -r for the output. Const fields can be used above their declaration, so
        /// keeping them at the end is fine.
        /// </summary>
        const string TXT_MERGE_ARGS = 
            " -b=\"@basefile\" -bn=\"@basesymbolic\" -bh=\"@basehash\"" +
            " -s=\"@sourcefile\" -sn=\"@sourcesymbolic\" -sh=\"@sourcehash\"" +
            " -d=\"@destinationfile\" -dh=\"@destinationhash\"" +
            " -a" +
            " -r=\"@output\"" +
            " -t=\"@filetype\"" +
            " -i=\"@comparationmethod\"" +
            " -e=\"@fileencoding\"" +
            " -m=\"@mergetype\"" +
            " -re=\"@resultencoding\"" +
            " --progress=\"@progress\"" +
            " --extrainfofile=\"@extrainfofile\"";

        /// <summary>
        /// Unlike the text merge template, this one sends no hashes and no -a, -t, -m or -re. It
        /// adds -dn for the destination.
        /// </summary>
        const string SEMANTIC_MERGE_ARGS = 
            " -b=\"@basefile\" -bn=\"@basesymbolic\"" +
            " -s=\"@sourcefile\" -sn=\"@sourcesymbolic\"" +
            " -d=\"@destinationfile\" -dn=\"@destinationsymbolic\"" +
            " -r=\"@output\"" +
            " -i=\"@comparationmethod\"" +
            " -e=\"@fileencoding\"" +
            " --progress=\"@progress\"" +
            " --extrainfofile=\"@extrainfofile\"";

        const string BIN_MERGE_ARGS =
            " -b=\"@basefile\" -bn=\"@basesymbolic\" -bh=\"@basehash\"" +
            " -s=\"@sourcefile\" -sn=\"@sourcesymbolic\" -sh=\"@sourcehash\"" +
            " -d=\"@destinationfile\" -dh=\"@destinationhash\"" +
            " -a" +
            " -r=\"@output\"" +
            " -m=\"@mergetype\"";

        /// <summary>
        /// Diff templates pass only source and destination, with no base and no output file.
        /// </summary>
        const string TXT_DIFF_ARGS =
            " -s=\"@sourcefile\" -sn=\"@sourcesymbolic\"" +
            " -d=\"@destinationfile\" -dn=\"@destinationsymbolic\"" +
            " -t=\"@filetype\"" +
            " -i=\"@comparationmethod\"" +
            " -e=\"@fileencoding\"";

        const string SEMANTIC_DIFF_ARGS =
            " -s=\"@sourcefile\" -sn=\"@sourcesymbolic\"" +
            " -d=\"@destinationfile\" -dn=\"@destinationsymbolic\"";

        /// <summary>
        /// This is the only diff template that includes -a.
        /// </summary>
        const string BIN_DIFF_ARGS =
            " -s=\"@sourcefile\" -sn=\"@sourcesymbolic\"" +
            " -d=\"@destinationfile\" -dn=\"@destinationsymbolic\"" +
            " -a -t=\"@filetype\"" +
            " -i=\"@comparationmethod\"" +
            " -e=\"@fileencoding\"";
    }
}
