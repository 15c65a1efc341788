/*
 * Turns a requested config path, or a bare file name, into a usable config file path and creates
 * missing folders along the way. GetConfigFilePathWithFallback handles explicit folders and file
 * paths, then hands relative results to GetConfigFilePath, which prefers a copy next to the
 * application and otherwise points into the user config folder.
 */
using System.IO;

namespace Codice.Utils
{
    public static class ConfigFileLocation
    {
        public static void AddTestConfigFilePath(
            string configFileName, string filePath)
        {
        }

        public static string GetConfigFilePathWithFallback(
            string desiredConfigFilePath, string fallbackConfigFileName)
        {
            if (string.IsNullOrEmpty(desiredConfigFilePath))
                return GetConfigFilePath(fallbackConfigFileName);

            // A trailing separator marks the value as a folder, so the folder is created now and
            // then, as an existing directory, gets fallbackConfigFileName appended.
            if (desiredConfigFilePath[desiredConfigFilePath.Length -
                	1] == Path.DirectorySeparatorChar)
            {
                if (!Directory.Exists(desiredConfigFilePath))
                    Directory.CreateDirectory(desiredConfigFilePath);
            }
            if (Directory.Exists(desiredConfigFilePath))
            {
                desiredConfigFilePath = Path.Combine(
                    desiredConfigFilePath,
                    fallbackConfigFileName);
            }
            else
            {
                string desiredConfigFileFolder =
                    Path.GetDirectoryName(desiredConfigFilePath);
                if (!string.IsNullOrEmpty(desiredConfigFileFolder) &&
                	!Directory.Exists(desiredConfigFileFolder))
                {
                    // Only a missing parent folder is created; the path is rebuilt on that
                    // folder's absolute form, so it becomes rooted and skips the lookup below.
                    desiredConfigFileFolder = Path.GetFullPath(
                        desiredConfigFileFolder);
                    Directory.CreateDirectory(desiredConfigFileFolder);
                    desiredConfigFilePath = Path.Combine(
                        desiredConfigFileFolder,
                        Path.GetFileName(desiredConfigFilePath));
                }
            }
            // Relative paths still reach this point when their folder already existed or they had
            // no folder part.
            if (!Path.IsPathRooted(desiredConfigFilePath))
            {
                desiredConfigFilePath = GetConfigFilePath(desiredConfigFilePath);
            }

            return desiredConfigFilePath;
        }

        public static string GetConfigFilePath(string configfileName)
        {
            string appFolder = ApplicationLocation.GetAppPath();

            string result = Path.Combine(appFolder, configfileName);
            if (File.Exists(result))
                return result;

            // The user-folder path is returned whether or not a file exists there.
            string userFolder = UserConfigFolder.GetFolder();
            result = Path.Combine(userFolder, configfileName);
            return result;
        }
    }
}
