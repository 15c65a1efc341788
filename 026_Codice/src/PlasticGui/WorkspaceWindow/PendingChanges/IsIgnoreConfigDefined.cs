/*
 * Reports whether ignore patterns exist for a workspace. It returns true when the patterns file is
 * in the workspace root, or when a global config file for that workspace is resolved and exists on
 * disk.
 */
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class IsIgnoreConfigDefined
    {
        public static bool For(string wkPath)
        {
            // Short-circuits, so the global config lookup runs only when the local file is absent.
            return IsIgnoredFileDefined(wkPath)
                || IsGlobalIgnoredConfigDefined(wkPath);
        }

        static bool IsIgnoredFileDefined(string wkPath)
        {
            string ignoredFilePath = Path.Combine(
                wkPath, IgnoredFilesFilter.PATTERNS_FILE_NAME);

            return File.Exists(ignoredFilePath);
        }

        static bool IsGlobalIgnoredConfigDefined(string wkPath)
        {
            // A missing global config instance, or an empty resolved path, counts as not defined
            // rather than as an error.
            IGlobalConfig config = GlobalConfig.Instance;
            if (config == null)
                return false;

            string configPath = config.GetGlobalConfigFileNameForWorkspace(wkPath,
                "workspacetree", IgnoredFilesFilter.PATTERNS_FILE_NAME, true);

            if (string.IsNullOrEmpty(configPath))
                return false;

            return File.Exists(configPath);
        }
    }
}
