/*
 * Loads external tool definitions from up to three externaltools.conf files: the one beside the
 * application, the one in the user config folder, and the workspace's global config file, which
 * may be downloaded from the server. It returns the tools that match a target filter. Parser reads
 * each line as "targets|name|command|args", where targets are enum names separated by colons. It
 * skips blank lines and lines starting with '#', and logs and skips malformed lines. A missing
 * file adds no tools.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Config;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.ExternalTools
{
    public static class LoadExternalTools
    {
        public static List<ExternalTool> GetAllConfiguredExternalTools(
            IGlobalConfig globalConfig,
            string wkPath,
            ExternalTool.ExternalToolTarget targetFilter,
            bool bAllowDownloadGlobalConfigFromServer)
        {
            // The results are simply appended in the order application, user, global. Tools with
            // the same name are all kept.
            List<ExternalTool> tools = Parser.Parse(
                ExternalToolsLocation.GetApplicationExternalToolsFile(),
                targetFilter);

            tools.AddRange(Parser.Parse(
                ExternalToolsLocation.GetExternalToolsPath(),
                targetFilter));

            tools.AddRange(Parser.Parse(
                ExternalToolsLocation.GetGlobalExternalToolsPath(
                    globalConfig, wkPath, bAllowDownloadGlobalConfigFromServer),
                targetFilter));

            return tools;
        }

        static class ExternalToolsLocation
        {
            public static string GetApplicationExternalToolsFile()
            {
                return Path.Combine(
                    ApplicationLocation.GetAppPath(), EXTERNAL_TOOLS_CONF_FILE);
            }

            public static string GetExternalToolsPath()
            {
                return UserConfigFolder.GetConfigFile(EXTERNAL_TOOLS_CONF_FILE);
            }

            public static string GetGlobalExternalToolsPath(
                IGlobalConfig globalConfig,
                string wkPath,
                bool bAllowDownloadGlobalConfigFromServer)
            {
                return globalConfig.GetGlobalConfigFileNameForWorkspace(
                    wkPath,
                    EXTERNAL_TOOLS_FOLDER_NAME,
                    EXTERNAL_TOOLS_CONF_FILE,
                    bAllowDownloadGlobalConfigFromServer);
            }

            const string EXTERNAL_TOOLS_FOLDER_NAME = "externaltools";
            const string EXTERNAL_TOOLS_CONF_FILE = "externaltools.conf";
        }

        public static class Parser
        {
            public static List<ExternalTool> Parse(
                string path,
                ExternalTool.ExternalToolTarget targetFilter)
            {
                List<ExternalTool> result = new List<ExternalTool>();

                // A null or empty path, or a file that does not exist, gives an empty list instead
                // of an error.
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    return result;

                StreamReader reader = new StreamReader(
                    File.OpenRead(path));

                // The finally block closes the reader even if reading throws.
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Lines are trimmed first, so indented comments and lines made only of
                        // whitespace are also skipped.
                        string cleanLine = line.Trim();

                        if (CanSkipLine(cleanLine))
                            continue;

                        ExternalTool entry;
                        if (!TryParseLine(cleanLine, out entry))
                        {
                            // The warning logs the line as it was, before trimming.
                            mLog.WarnFormat("Unexpected external tool line: {0}", line);
                            continue;
                        }

                        // Tools that parse correctly but do not match the filter are dropped
                        // without a warning.
                        if (!entry.AppliesTo(targetFilter))
                            continue;

                        result.Add(entry);
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                }

                return result;
            }

            static bool CanSkipLine(string line)
            {
                return string.IsNullOrEmpty(line) || line.StartsWith(COMMENT_START);
            }

            static bool TryParseLine(string line, out ExternalTool tool)
            {
                tool = null;

                // A line needs exactly four fields, so an argument string that itself contains '|'
                // is rejected. For example, "Branch:Label | Open | notepad | @object" becomes
                // targets 6, name "Open", command "notepad" and args "@object".
                string[] lineParts = line.Split(FIELD_SEPARATOR);
                if (lineParts.Length != 4)
                    return false;

                ExternalTool.ExternalToolTarget targets;
                if (!TryParseTargetField(lineParts[0].Trim(), out targets))
                    return false;

                tool = new ExternalTool(targets,
                    lineParts[1].Trim(), lineParts[2].Trim(), lineParts[3].Trim());
                return true;
            }

            static bool TryParseTargetField(string field, out ExternalTool.ExternalToolTarget targets)
            {
                targets = ExternalTool.ExternalToolTarget.None;

                // An empty targets field makes the whole line invalid.
                if (string.IsNullOrEmpty(field))
                    return false;

                string[] multipleTargets = field.Split(TARGET_SEPARATOR);

                foreach (string singleTarget in multipleTargets)
                {
                    ExternalTool.ExternalToolTarget target;
                    // One unknown target name makes the whole line invalid, even if the other
                    // names parse.
                    if (!TryParseSingleTarget(singleTarget.Trim(), out target))
                        return false;

                    targets = targets | target;
                }

                return true;
            }

            static bool TryParseSingleTarget(string singleTarget, out ExternalTool.ExternalToolTarget target)
            {
                target = ExternalTool.ExternalToolTarget.None;

                try
                {
                    // Parsing ignores case, so "branch" works. Enum.Parse also accepts numbers
                    // such as "8". A "None" target parses, but such a tool never passes AppliesTo.
                    target = (ExternalTool.ExternalToolTarget)System.Enum.Parse(
                        typeof(ExternalTool.ExternalToolTarget), singleTarget, true);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            const string COMMENT_START = "#";
            const char FIELD_SEPARATOR = '|';
            const char TARGET_SEPARATOR = ':';

            static readonly Codice.LogWrapper.ILog mLog = Codice.LogWrapper.LogManager.GetLogger("ExternalToolsParser");
        }
    }
}
