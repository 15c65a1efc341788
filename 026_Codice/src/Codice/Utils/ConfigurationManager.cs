/*
 * Keeps one process-wide cache of configuration files, keyed by the name callers pass, and puts
 * typed getters, setters and save calls on top of it. Every access goes through GetConfigFile,
 * which returns the cached file or loads it once, from the application folder, then the user
 * config folder, or otherwise as an empty file under the user folder. Typed getters parse the
 * entry text and return a MinValue sentinel on failure, which the overloads that take a default
 * replace with that default.
 */
using System.Collections.Generic;
using System.IO;

namespace Codice.Utils
{
    public class ConfigurationManager
    {
        /// <summary>
        /// A stored value equal to int.MinValue cannot be told apart from a missing or unparsable
        /// one, so it also yields defaultValue.
        /// </summary>
        public static int GetInt(string configFile, string configKey, int defaultValue)
        {
            int result = GetInt(configFile, configKey);
            if (result == int.MinValue)
                return defaultValue;

            return result;
        }

        /// <summary>
        /// TryParse fails on a null entry as well as on text such as "12a", and both cases return
        /// int.MinValue.
        /// </summary>
        public static int GetInt(string configFile, string configKey)
        {
            string strVal = GetEntry(configFile, configKey);

            int result;
            if (int.TryParse(strVal, out result))
                return result;

            return int.MinValue;
        }

        /// <summary>
        /// Same parsing as the two-argument overload, but it reads from the named section.
        /// </summary>
        public static int GetInt(string configFile, string configSection, string configKey)
        {
            string strVal = GetEntry(configFile, configSection, configKey);

            int result;
            if (int.TryParse(strVal, out result))
                return result;

            return int.MinValue;
        }

        public static long GetLong(string configFile, string configKey, long defaultValue)
        {
            long result = GetLong(configFile, configKey);
            if (result == long.MinValue)
                return defaultValue;

            return result;
        }

        public static long GetLong(string configFile, string configKey)
        {
            string strVal = GetEntry(configFile, configKey);

            long result;
            if (long.TryParse(strVal, out result))
                return result;

            return long.MinValue;
        }

        public static float GetFloat(string configFile, string configKey, float defaultValue)
        {
            float result = GetFloat(configFile, configKey);
            if (result == float.MinValue)
                return defaultValue;

            return result;
        }

        public static float GetFloat(string configFile, string configKey)
        {
            string strVal = GetEntry(configFile, configKey);

            float result;
            // Parsing uses the current culture, so the decimal separator depends on the machine's
            // settings.
            if (float.TryParse(strVal, out result))
                return result;

            return float.MinValue;
        }

        public static double GetDouble(string configFile, string configKey, double defaultValue)
        {
            double result = GetDouble(configFile, configKey);
            if (result == double.MinValue)
                return defaultValue;

            return result;
        }

        public static double GetDouble(string configFile, string configKey)
        {
            string strVal = GetEntry(configFile, configKey);

            double result;
            if (double.TryParse(strVal, out result))
                return result;

            return double.MinValue;
        }

        /// <summary>
        /// A missing entry or non-boolean text reads as false.
        /// </summary>
        public static bool GetBool(string configFile, string configKey)
        {
            return GetBool(configFile, configKey, false);
        }

        public static bool GetBool(string configFile, string configKey, bool defaultValue)
        {
            string strBool = GetEntry(configFile, configKey);

            bool result;
            // bool.TryParse accepts only "true" or "false", ignoring case and surrounding
            // whitespace, so "1" or "yes" gives defaultValue.
            if (bool.TryParse(strBool, out result))
                return result;

            return defaultValue;
        }

        /// <summary>
        /// An entry that is present but empty counts as undefined, the same as an absent key.
        /// </summary>
        public static bool HasEntryDefined(string configFile, string configKey)
        {
            string entryValue = GetEntry(configFile, "", configKey);
            return !string.IsNullOrEmpty(entryValue);
        }

        public static string GetEntry(string configFile, string configKey)
        {
            // Every sectionless overload passes "" as the section name.
            return GetEntry(configFile, "", configKey);
        }

        public static string GetEntry(string configFile, string configSection, string configKey)
        {
            ConfigurationFile config = GetConfigFile(configFile);
            return config == null ? null : config.GetEntryValue(configSection, configKey);
        }

        public static void SetEntry(string configFile, string configKey, string val)
        {
            SetEntry(configFile, "", configKey, val);
        }

        public static void SetEntry(string configFile, string configSection, string configKey, string val)
        {
            ConfigurationFile config = GetConfigFile(configFile);
            if (config != null)
            {
                config.SetEntryValue(configSection, configKey, val);
            }
        }

        public static ConfigurationSection GetSection(string configFile, string configSection)
        {
            ConfigurationFile config = GetConfigFile(configFile);
            return config == null ? null : config.GetSection(configSection);
        }

        public static void SaveAll()
        {
            // The cache lock is held across every save, so any lookup on another thread waits
            // until all files have been written.
            lock (mConfigFiles)
            {
                foreach (ConfigurationFile configFile in mConfigFiles.Values)
                {
                    configFile.Save();
                }
            }
        }

        public static void Save(string configFile)
        {
            ConfigurationFile config = GetConfigFile(configFile);
            if (config != null)
                config.Save();
        }

        public static void ReloadFile(string configFile)
        {
            lock (mConfigFiles)
            {
                // Replaces the cached object with a fresh load, so in-memory changes to the old
                // one no longer reach the cache.
                mConfigFiles[configFile] = LoadConfigFile(configFile);
            }
        }

        public static void SetEmptyConfigFile(string configFile)
        {
            lock (mConfigFiles)
            {
                // Installs an empty file object without reading disk; its path is the bare name,
                // not one combined with a folder.
                mConfigFiles[configFile] = new ConfigurationFile(configFile);
            }
        }

        public static void ResetConfigFileForTesting(string configFile)
        {
            lock (mConfigFiles)
            {
                // Removing the entry makes the next access load the file again.
                mConfigFiles.Remove(configFile);
            }
        }

        static ConfigurationFile GetConfigFile(string configFile)
        {
            ConfigurationFile result;
            // Lookup, load and insert happen under one lock, so concurrent callers load a name
            // only once; the file I/O runs while the lock is held.
            lock (mConfigFiles)
            {
                if (mConfigFiles.TryGetValue(configFile, out result))
                    return result;

                result = LoadConfigFile(configFile);
                mConfigFiles.Add(configFile, result);
            }

            return result;
        }

        static ConfigurationFile LoadConfigFile(string configFile)
        {
            // Search order is the application folder, then the user config folder; a file found in
            // neither becomes a new empty file whose path is in the user folder.
            string appPath = ApplicationLocation.GetAppPath();

            ConfigurationFile result = TryLoadOn(appPath, configFile);

            if (result != null)
                return result;

            string userPath = UserConfigFolder.GetFolder();

            result = TryLoadOn(userPath, configFile);

            if (result != null)
                return result;

            return new ConfigurationFile(Path.Combine(userPath, configFile));
        }

        static ConfigurationFile TryLoadOn(string path, string configFile)
        {
            string configFilePath = Path.Combine(path, configFile);

            // Returns null only when the file is absent, which lets the caller try the next
            // folder; an existing file is loaded at once.
            if (!File.Exists(configFilePath))
                return null;

            ConfigurationFile result = new ConfigurationFile(configFilePath);

            result.Load();

            return result;
        }

        /// <summary>
        /// The default string comparer is case-sensitive, so one file reached under two differently
        /// spelled names is cached twice.
        /// </summary>
        static Dictionary<string, ConfigurationFile> mConfigFiles = new Dictionary<string, ConfigurationFile>();
    }
}
