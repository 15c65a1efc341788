/*
 * Persists upgrade-notification state in a small key=value text file: the last version notified,
 * when it was notified, and the last version marked as viewed. Every public method reads the whole
 * file into a NewVersionNotificationData before inspecting or changing it. The writing methods
 * then rewrite all three lines, so each call sees the state left by the previous one. A missing
 * file reads as null versions and DateTime.MinValue.
 */
using System;
using System.IO;

using Codice.Utils;

namespace PlasticGui.Help.NewVersions
{
    public static class NewVersionNotificationStorage
    {
        /// <summary>
        /// A non-empty path redirects every read and write to that file; null or empty restores the
        /// normal config location.
        /// </summary>
        public static void SetConfigFileForTesting(string configFile)
        {
            mConfigFileForTesting = configFile;
        }

        public static void MarkAsViewed(string version)
        {
            string file = GetConfigFile();
            NewVersionNotificationData data = Read(file);

            data.LastVersionViewed = version;
            Save(file, data);
        }

        public static void SetLastTimeNotified(string version, DateTime now)
        {
            string file = GetConfigFile();
            NewVersionNotificationData data = Read(file);

            data.LastVersionNotified = version;
            data.LastTimeNotified = now;

            Save(file, data);
        }

        /// <summary>
        /// Returns DateTime.MinValue unless version matches the stored one, so a caller subtracting
        /// it from now gets a span of many years, which reads as long ago.
        /// </summary>
        public static DateTime GetLastTimeNotified(string version)
        {
            NewVersionNotificationData data = Read(GetConfigFile());

            if (string.IsNullOrEmpty(version) ||
                version != data.LastVersionNotified)
                return DateTime.MinValue;

            return data.LastTimeNotified;
        }

        public static bool IsAlreadyNotified(string version)
        {
            NewVersionNotificationData data = Read(GetConfigFile());

            if (string.IsNullOrEmpty(version) ||
                version != data.LastVersionNotified)
                return false;

            return true;
        }

        public static bool IsMarkedAsViewed(string version)
        {
            NewVersionNotificationData data = Read(GetConfigFile());

            if (string.IsNullOrEmpty(version) ||
                version != data.LastVersionViewed)
                return false;

            return true;
        }

        /// <summary>
        /// Clears the viewed version whatever it was, not only for one particular version.
        /// </summary>
        public static void MarkAsNotViewed()
        {
            string file = GetConfigFile();
            NewVersionNotificationData data = Read(file);

            data.LastVersionViewed = string.Empty;
            Save(file, data);
        }

        static string GetConfigFile()
        {
            if (!string.IsNullOrEmpty(mConfigFileForTesting))
                return mConfigFileForTesting;

            return ConfigFileLocation.GetConfigFilePath(CONFIG_FILE_NAME);
        }

        /// <summary>
        /// Lines starting with # are skipped, and each value is the text after the first '='. A key
        /// repeated later in the file overwrites the earlier value. The time is read back with
        /// DateTime.Parse from the text that Save writes through FormatDateTime.
        /// </summary>
        static NewVersionNotificationData Read(string file)
        {
            NewVersionNotificationData result = new NewVersionNotificationData();

            if (!File.Exists(file))
                return result;

            using (StreamReader sr = new StreamReader(file))
            {
                string line = null;

                while ((line = sr.ReadLine()) != null)
                {
                    if (line.StartsWith("#"))
                        continue;

                    if (line.StartsWith(LAST_VERSION_NOTIFIED))
                        result.LastVersionNotified = line.Substring(line.IndexOf("=") + 1);

                    if (line.StartsWith(LAST_TIME_NOTIFIED))
                        result.LastTimeNotified = DateTime.Parse(line.Substring(line.IndexOf("=") + 1));

                    if (line.StartsWith(LAST_VERSION_VIEWED))
                        result.LastVersionViewed = line.Substring(line.IndexOf("=") + 1);
                }
            }

            return result;
        }

        /// <summary>
        /// Overwrites the file with all three keys. A null version is written as an empty value and
        /// reads back as an empty string, which the checks treat like null through
        /// string.IsNullOrEmpty.
        /// </summary>
        static void Save(string file, NewVersionNotificationData data)
        {
            using (StreamWriter sw = new StreamWriter(file, false))
            {
                sw.WriteLine(string.Format("{0}{1}", LAST_VERSION_NOTIFIED, data.LastVersionNotified));
                sw.WriteLine(string.Format("{0}{1}", LAST_TIME_NOTIFIED, FormatDateTime(data.LastTimeNotified)));
                sw.WriteLine(string.Format("{0}{1}", LAST_VERSION_VIEWED, data.LastVersionViewed));
            }
        }

        static string FormatDateTime(DateTime timestamp)
        {
            return timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        class NewVersionNotificationData
        {
            public DateTime LastTimeNotified;
            public string LastVersionNotified;
            public string LastVersionViewed;
        }

        const string LAST_VERSION_NOTIFIED = "last_version_notified=";
        const string LAST_TIME_NOTIFIED = "last_time_notified=";
        const string LAST_VERSION_VIEWED = "last_version_viewed=";
        const string CONFIG_FILE_NAME = "plasticupgradenotification.conf";

        static string mConfigFileForTesting;
    }
}
