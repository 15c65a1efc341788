/*
 * Registers external diff and merge tool command lines for Windows clients into a client config
 * object. Each diff tool, and the .doc/.docx merge tool, points at a helper script or program
 * expected in a "diffscripts" folder beside the running assembly; each is registered only when
 * that file exists. The YAML and .meta merge tools are always registered. Command lines are built
 * by filling a format string with the file path and, for scripts, the script engine language code;
 * the "@..." placeholders are left for the tool runner to substitute.
 */
using System.IO;
using System.Reflection;

using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.Common
{
    internal static class WinDiffMergeToolConfig
    {
        /// <summary>
        /// Each setter works independently, so a missing script skips only its own file types.
        /// </summary>
        internal static void SetAllDiffTools(ClientConfigData configData)
        {
            SetMsWordDiffTool(configData);
            SetMsExcelDiffTool(configData);
            SetMsPptDiffTool(configData);
            SetOpenOfficeWriterDiffTool(configData);
        }

        internal static void SetAllMergeTools(ClientConfigData configData)
        {
            SetMsWordMergeTool(configData);
            SetUnityYamlMergeTool(configData);
            SetUnityMetaFilesMergeTool(configData);
        }

        static void SetMsWordDiffTool(ClientConfigData configData)
        {
            string diffTool = GetMsWordDiffTool();
            if (diffTool == null)
                return;

            // Extensions are passed as one semicolon-separated string, together with a
            // single-entry command list.
            FillToolsConfig.SetDiffTool(
                configData,
                ".doc;.docx",
                EnumRevisionType.enDirectory,
                new string[] { diffTool });
        }

        static void SetMsExcelDiffTool(ClientConfigData configData)
        {
            string diffTool = GetMsExcelDiffTool();
            if (diffTool == null)
                return;

            FillToolsConfig.SetDiffTool(
                configData,
                ".xls;.xlsx",
                EnumRevisionType.enDirectory,
                new string[] { diffTool });
        }

        static void SetMsPptDiffTool(ClientConfigData configData)
        {
            string diffTool = GetMsPptDiffTool();
            if (diffTool == null)
                return;

            FillToolsConfig.SetDiffTool(
                configData,
                ".ppt;.pptx",
                EnumRevisionType.enDirectory,
                new string[] { diffTool });
        }

        static void SetOpenOfficeWriterDiffTool(ClientConfigData configData)
        {
            string diffTool = GetOpenOfficeWriterDiffTool();
            if (diffTool == null)
                return;

            FillToolsConfig.SetDiffTool(
                configData,
                ".odt;.ods",
                EnumRevisionType.enDirectory,
                new string[] { diffTool });
        }

        static void SetMsWordMergeTool(ClientConfigData configData)
        {
            string mergeTool = GetMsWordMergeTool();
            if (mergeTool == null)
                return;

            FillToolsConfig.SetMergeTool(
                configData,
                ".doc;.docx",
                EnumRevisionType.enDirectory,
                new string[] { mergeTool });
        }

        /// <summary>
        /// This setter does no existence check: the path returned by
        /// GetUnityYAMLMergeInstallationPath is formatted in as is. Two commands are registered,
        /// the YAML merge first and the built-in merge tool second.
        /// </summary>
        static void SetUnityYamlMergeTool(ClientConfigData configData)
        {
            string unityYamlMergePath = GetUnityYAMLMergeInstallationPath.ForWindows();

            string mergeTool = string.Format(
                DEFAULT_UNITY_MERGE_TOOL_FORMAT, unityYamlMergePath);

            FillToolsConfig.SetMergeTool(
                configData,
                ".prefab;.unity",
                EnumRevisionType.enDirectory,
                new string[] {
                    mergeTool,
                    EXTENDED_MERGE_TOOL
                });
        }

        /// <summary>
        /// .meta files are registered as text files that use only the built-in merge tool.
        /// </summary>
        static void SetUnityMetaFilesMergeTool(ClientConfigData configData)
        {
            FillToolsConfig.SetMergeTool(
                configData,
                ".meta",
                EnumRevisionType.enTextFile,
                new string[] {
                    EXTENDED_MERGE_TOOL
                });
        }

        /// <summary>
        /// Selects the //E: engine switch passed to wscript.exe.
        /// </summary>
        private enum LanguageScript
        {
            JavaScript,
            VisualBasicScript
        }

        static string GetMsWordDiffTool()
        {
            return GetConfiguredScript(
                DEFAULT_DIFF_SCRIPT_FORMAT,
                DEFAULT_MSWORD_DIFF_SCRIPT,
                LanguageScript.JavaScript);
        }

        static string GetMsExcelDiffTool()
        {
            return GetConfiguredScript(
                DEFAULT_DIFF_SCRIPT_FORMAT,
                DEFAULT_MSEXCEL_DIFF_SCRIPT,
                LanguageScript.JavaScript);
        }

        static string GetMsPptDiffTool()
        {
            return GetConfiguredScript(
                DEFAULT_DIFF_SCRIPT_FORMAT,
                DEFAULT_MSPPT_DIFF_SCRIPT,
                LanguageScript.JavaScript);
        }

        static string GetOpenOfficeWriterDiffTool()
        {
            return GetConfiguredScript(
                DEFAULT_DIFF_SCRIPT_FORMAT,
                DEFAULT_OPEN_OFFICE_WRITER_DIFF_SCRIPT,
                LanguageScript.VisualBasicScript);
        }

        static string GetMsWordMergeTool()
        {
            return GetConfiguredTool(
                DEFAULT_MERGE_TOOL_FORMAT,
                DEFAULT_MSWORD_MERGE_TOOL);
        }

        static string GetConfiguredScript(
            string scriptFormat,
            string scriptFileName,
            LanguageScript language)
        {
            string scriptFullPath = GetScriptFullPath(scriptFileName);
            if (!File.Exists(scriptFullPath))
                return null;

            return string.Format(
                scriptFormat,
                scriptFullPath,
                GetScriptLanguageCode(language));
        }

        /// <summary>
        /// Same lookup as for scripts but without a language code; the program path fills the {0}
        /// slot of the merge format.
        /// </summary>
        static string GetConfiguredTool(
            string toolFormat,
            string toolFilename)
        {
            string toolFullPath = GetScriptFullPath(toolFilename);
            if (!File.Exists(toolFullPath))
                return null;

            return string.Format(toolFormat, toolFullPath);
        }

        static string GetScriptLanguageCode(LanguageScript language)
        {
            switch (language)
            {
                case LanguageScript.JavaScript:
                    return "javascript";
                case LanguageScript.VisualBasicScript:
                    return "vbscript";
                default:
                    return "unknownscript";
            }
        }

        /// <summary>
        /// Resolves relative to the executing assembly's directory rather than the working
        /// directory, so the result does not depend on where the process was started.
        /// </summary>
        static string GetScriptFullPath(string scriptFileName)
        {
            string assemblyDir =
                AssemblyLocation.GetAssemblyDirectory(Assembly.GetExecutingAssembly());

            string diffScriptsDir = Path.Combine(assemblyDir, DIFF_SCRIPTS_DIR_NAME);

            return Path.Combine(diffScriptsDir, scriptFileName);
        }

        const string DIFF_SCRIPTS_DIR_NAME = "diffscripts";

        const string DEFAULT_DIFF_SCRIPT_FORMAT =
            "wscript.exe \"{0}\" \"@sourcefile\" \"@destinationfile\" //E:{1}";

        /// <summary>
        /// The destination file comes before the source, the reverse of the diff format's argument
        /// order.
        /// </summary>
        const string DEFAULT_MERGE_TOOL_FORMAT =
            "\"{0}\" \"@destinationfile\" \"@sourcefile\"  \"@output\"";

        const string DEFAULT_MSWORD_DIFF_SCRIPT    = "diff-doc.js";
        const string DEFAULT_MSEXCEL_DIFF_SCRIPT   = "diff-xls.js";
        const string DEFAULT_MSPPT_DIFF_SCRIPT     = "diff-ppt.js";
        const string DEFAULT_OPEN_OFFICE_WRITER_DIFF_SCRIPT = "diff-odt.vbs";
        const string DEFAULT_MSWORD_MERGE_TOOL     = "merge-doc.exe";

        const string DEFAULT_UNITY_MERGE_TOOL_FORMAT =
            "\"{0}\" merge -p \"@basefile\" \"@sourcefile\" \"@destinationfile\" \"@output\"";

        /// <summary>
        /// Arguments for the built-in merge tool. The runner replaces each "@" token with base,
        /// source and destination files, their names and hashes, encodings, merge type and the
        /// output path.
        /// </summary>
        const string EXTENDED_MERGE_TOOL =
            "mergetool -b=\"@basefile\" -bn=\"@basesymbolic\" -bh=\"@basehash\""
            + " -s=\"@sourcefile\" -sn=\"@sourcesymbolic\" -sh=\"@sourcehash\""
            + " -d=\"@destinationfile\" -dh=\"@destinationhash\" -a -r=\"@output\""
            + " -t=\"@filetype\" -i=\"@comparationmethod\" -e=\"@fileencoding\""
            + " -m=\"@mergetype\" -re=\"@resultencoding\" --progress=\"@progress\""
            + " --extrainfofile=\"@extrainfofile\"";
    }
}
