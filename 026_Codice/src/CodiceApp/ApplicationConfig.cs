/*
 * Locates config files for a named subdirectory, preferring that subdirectory under
 * eventStoragePath and otherwise falling back to the user config folder.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Utils;

namespace CodiceApp
{
    public static class ApplicationConfig
    {
        internal static string GetConfigFileName(
            string eventStoragePath, string directoryName, string configfile)
        {
            string configDirectory = Path.Combine(eventStoragePath, directoryName);

            // The storage directory is used only if it exists; otherwise the path comes from the
            // user folder whether or not the file exists.
            if (Directory.Exists(configDirectory))
            {
                return Path.Combine(configDirectory, configfile);
            }

            return UserConfigFolder.GetSubFolderFile(directoryName, configfile);
        }

        internal static List<string> GetConfigFileNameList(
            string eventStoragePath, string directoryName, string searchPattern)
        {
            List<string> files = new List<string>();

            string configDirectory = Path.Combine(eventStoragePath, directoryName);

            // When the storage directory exists, only its matches are returned, even if there are
            // none; the user folder is searched only when it is missing, and the list is empty if
            // neither folder exists.
            if (Directory.Exists(configDirectory))
            {
                files.AddRange(Directory.GetFiles(configDirectory, searchPattern));
                return files;
            }

            configDirectory = Path.Combine(UserConfigFolder.GetFolder(), directoryName);
            if (Directory.Exists(configDirectory))
            {
                files.AddRange(Directory.GetFiles(configDirectory, searchPattern));
            }
            return files;
        }
    }
}
