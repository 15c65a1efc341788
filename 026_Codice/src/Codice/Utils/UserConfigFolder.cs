/*
 * Resolves the per-user folder that holds configuration files and builds file and subfolder paths
 * inside it, creating folders as they are needed. A non-empty value from
 * PlasticHomeEnvironmentVariable.GetValue is used directly as the folder. Otherwise the folder
 * name set by Initialize, or the built-in default name, goes under the local application data
 * folder on Windows, or becomes a dot-prefixed folder under the personal folder on other
 * platforms. Initialize only stores the name, so it affects only lookups made after it runs.
 */
using System;
using System.IO;

namespace Codice.Utils
{
    public static class UserConfigFolder
    {
        public static void Initialize(string configSavingFolder)
        {
            mConfigSavingFolder = configSavingFolder;
        }

        public static string GetConfigSavingFolder()
        {
            // A null or empty name, including the case where Initialize was never called, falls
            // back to plastic4.
            if (string.IsNullOrEmpty(mConfigSavingFolder))
                return PLASTIC_CONFIG_SAVING_FOLDER;

            return mConfigSavingFolder;
        }

        /// <summary>
        /// The environment variable and the folder's existence are checked on every call, and a
        /// missing folder is created.
        /// </summary>
        public static string GetFolder()
        {
            string environmentVariable = PlasticHomeEnvironmentVariable.GetValue();
            string folder = string.IsNullOrEmpty(environmentVariable)
                ? GetUserFolder(GetConfigSavingFolder())
                : environmentVariable;
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Only the path is built; the file itself is not created.
        /// </summary>
        public static string GetConfigFile(string fileName)
        {
            string folder = GetFolder();
            return Path.Combine(folder, fileName);
        }

        public static string GetSubFolder(string subFolderName)
        {
            string folder = GetFolder();
            string subFolder = Path.Combine(folder, subFolderName);
            if (!Directory.Exists(subFolder))
                Directory.CreateDirectory(subFolder);

            return subFolder;
        }

        public static string GetSubFolderFile(string subFolder, string fileName)
        {
            string folder = GetSubFolder(subFolder);
            return Path.Combine(folder, fileName);
        }

        public static string GetUserFolder(string clientConfigSavingPath)
        {
            return GetUserFolderFromEnvironment(clientConfigSavingPath);
        }

        static string GetUserFolderFromEnvironment(string clientConfigSavingPath)
        {
            if (PlatformIdentifier.IsWindows())
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    clientConfigSavingPath);
            }

            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                GetNonWindowsPath(clientConfigSavingPath));
        }

        /// <summary>
        /// Prefixes a dot, so plastic4 becomes .plastic4.
        /// </summary>
        static string GetNonWindowsPath(string clientConfigSavingPath)
        {
            return String.Format(".{0}", clientConfigSavingPath);
        }

        const string PLASTIC_CONFIG_SAVING_FOLDER = "plastic4";
        static string mConfigSavingFolder;
    }
}
