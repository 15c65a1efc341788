/*
 * Persists two kinds of per-user help state in the user config folder. Dismissals ("don't show
 * again") go to a plain text file with one key per line, handled by KeyStorage, which rereads and
 * rewrites the whole file on each call. Help already seen goes to a configuration file through
 * ConfigurationManager, which stores a last-seen DateTime per key, and GetAlreadySeenKeysInDate
 * filters these by date. Keys that do not parse as HelpEntry names are logged and left out of the
 * returned sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.LogWrapper;
using Codice.Utils;


namespace PlasticGui.Help
{
    /// <summary>
    /// Persists decisions of don't show again (for final user), 
    /// and already seen.
    /// </summary>
    public static class HelpViewStatusStorage
    {
        public static void AddDontShowAgain(string key)
        {
            KeyStorage.AddKeyToStore(GetDontShowAgainFile(), key);
        }

        public static void RemoveDontShowAgain(string key)
        {
            KeyStorage.RemoveKeyFromStore(GetDontShowAgainFile(), key);
        }

        public static bool IsDontShowAgain(string key)
        {
            return KeyStorage.IsKeyInStore(GetDontShowAgainFile(), key);
        }

        /// <summary>
        /// Returns null, not an empty set, when the file does not exist or cannot be read.
        /// </summary>
        public static HashSet<HelpEntry> GetDontShowAgainKeys()
        {
            return KeyStorage.GetKeys(GetDontShowAgainFile());
        }

        /// <summary>
        /// Compares the day part of each stored value with date as given. Passing a date without a
        /// time therefore keeps entries seen on that day or later, and drops an entry seen the day
        /// before.
        /// </summary>
        public static HashSet<HelpEntry> GetAlreadySeenKeysInDate(DateTime date)
        {
            HashSet<HelpEntry> result = new HashSet<HelpEntry>();

            ConfigurationSection section = ConfigurationManager.GetSection(
                GetAlreadySeenFile(), string.Empty);

            foreach (string key in section.GetKeys())
            {
                DateTime lastSeenDate = section.GetDateTime(key, 0);

                if (lastSeenDate.Date < date)
                    continue;

                HelpEntry entry;

                if (TryParseHelpEntry(key.Trim(), out entry))
                    result.Add(entry);
            }

            return result;
        }

        public static void AddAlreadySeen(string key, DateTime now)
        {
            string configFile = GetAlreadySeenFile();
            ConfigurationSection section = ConfigurationManager.GetSection(
                configFile, string.Empty);

            // Overwrites any earlier date for the key, then saves the whole configuration file.
            section.SetDateTime(key, now);
            ConfigurationManager.Save(configFile);
        }

        static string GetDontShowAgainFile()
        {
            return UserConfigFolder.GetConfigFile(DONT_SHOW_AGAIN_FILE_NAME);
        }

        static string GetAlreadySeenFile()
        {
            return UserConfigFolder.GetConfigFile(ALREADY_SEEN_FILE_NAME);
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and throws on unknown names. The exception is logged,
        /// result stays HelpEntry.None and the method returns false.
        /// </summary>
        static bool TryParseHelpEntry(string value, out HelpEntry result)
        {
            result = HelpEntry.None;

            try
            {
                result = (HelpEntry)Enum.Parse(typeof(HelpEntry), value);
                return true;
            }
            catch (Exception e)
            {
                mLog.ErrorFormat("Cannot parse the help entry '{0}': {1}", value, e.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, e.StackTrace);
            }

            return false;
        }

        const string DONT_SHOW_AGAIN_FILE_NAME = "guihelp-dontshowagain.conf";
        const string ALREADY_SEEN_FILE_NAME = "guihelp-alreadyseen.conf";

        static readonly ILog mLog = LogManager.GetLogger("HelpStatusStore");
        static ConfigurationFile mAlreadySeenConfig = new ConfigurationFile(GetAlreadySeenFile());

        public static class KeyStorage
        {
            /// <summary>
            /// Reads all lines into a set, so duplicate lines collapse. The trimmed key is added
            /// only if new, and the file is then rewritten in the set's enumeration order, so the
            /// original line order is not kept. Nothing is written when the key is already present,
            /// and errors are logged rather than thrown.
            /// </summary>
            public static void AddKeyToStore(string storeFile, string key)
            {
                try
                {
                    HashSet<string> keys = File.Exists(storeFile) ?
                            new HashSet<string>(File.ReadAllLines(storeFile)) :
                            new HashSet<string>();

                    string keyTrimmed = key.Trim();

                    if (keys.Contains(keyTrimmed))
                        return;

                    keys.Add(keyTrimmed);

                    File.WriteAllLines(storeFile, keys.ToArray());
                }
                catch (Exception e)
                {
                    mLog.ErrorFormat(
                        "Unable to add key '{0}' to help status store: {1}",
                        key, e.Message);
                    mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, e.StackTrace);
                }
            }

            /// <summary>
            /// A missing file means there is nothing to remove. The key is matched exactly as
            /// passed, without trimming, against whole lines.
            /// </summary>
            public static void RemoveKeyFromStore(string storeFile, string key)
            {
                if (!File.Exists(storeFile))
                    return;

                try
                {
                    HashSet<string> keys = new HashSet<string>(File.ReadAllLines(storeFile));

                    if (!keys.Contains(key))
                        return;

                    keys.Remove(key);

                    File.WriteAllLines(storeFile, keys.ToArray());
                }
                catch (Exception e)
                {
                    mLog.ErrorFormat(
                        "Unable to remove key '{0}' from help status store: {1}",
                        key, e.Message);
                    mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, e.StackTrace);
                }
            }

            /// <summary>
            /// Each line is trimmed and parsed. Lines that are not HelpEntry names are skipped, so
            /// the set can be empty even when the file is not.
            /// </summary>
            public static HashSet<HelpEntry> GetKeys(string storeFile)
            {
                if (!File.Exists(storeFile))
                    return null;

                HashSet<HelpEntry> result = new HashSet<HelpEntry>();

                try
                {
                    foreach (string helpEntry in File.ReadAllLines(storeFile))
                    {
                        HelpEntry entry;

                        if (TryParseHelpEntry(helpEntry.Trim(), out entry))
                            result.Add(entry);
                    }

                    return result;
                }
                catch (Exception e)
                {
                    mLog.ErrorFormat(
                        "Unable to read the help status store: {0}", e.Message);
                    mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, e.StackTrace);
                }

                return null;
            }

            /// <summary>
            /// Exact, untrimmed match against whole lines; a missing or unreadable file counts as
            /// not stored.
            /// </summary>
            public static bool IsKeyInStore(string storeFile, string key)
            {
                if (!File.Exists(storeFile))
                    return false;

                try
                {
                    HashSet<string> keys = new HashSet<string>(File.ReadAllLines(storeFile));
                    return keys.Contains(key);
                }
                catch (Exception e)
                {
                    mLog.ErrorFormat(
                        "Unable to read the help status store: {0}", e.Message);
                    mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, e.StackTrace);
                }

                return false;
            }
        }
    }
}
