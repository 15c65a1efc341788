/*
 * Keeps a sectioned key=value text file in memory as a sorted map of sections. Load rebuilds the
 * map from the file and Save writes the whole map back. GetSection creates a section when asked
 * for a new name, so reads and writes through GetEntryValue or SetEntryValue can add empty
 * sections. Reads see the file's contents only after Load has run.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Codice.Utils
{
    /// <summary>
    /// A text config file of "key=value" lines grouped under "[section]" headers. Entries before
    /// the first header belong to the section named "". Lines starting with '#' are comments.
    /// </summary>
    public class ConfigurationFile
    {
        public ConfigurationFile(string path)
        {
            mPath = path;
        }

        public void Load()
        {
            // Clearing first means a reload drops any entries set in memory since the last Load.
            mSections.Clear();

            ConfigurationSection current = GetSection(string.Empty);

            foreach (string rawLine in File.ReadAllLines(mPath))
            {
                string line = rawLine.Trim();

                if (line.Length == 0 || line.StartsWith("#"))
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // "[ core ]" gives section "core"; a repeated header adds to the same section
                    // again.
                    current = GetSection(line.Substring(1, line.Length - 2).Trim());
                    continue;
                }

                // The split is at the first '=', so "a=b=c" gives key "a" and value "b=c"; lines
                // with no '=' are skipped.
                int separator = line.IndexOf('=');
                if (separator < 0)
                    continue;

                current.SetString(
                    line.Substring(0, separator).Trim(),
                    line.Substring(separator + 1).Trim());
            }
        }

        public void Save()
        {
            string directory = Path.GetDirectoryName(mPath);
            // Missing parent folders are created so that File.WriteAllText can write the file.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            StringBuilder content = new StringBuilder();

            foreach (ConfigurationSection section in mSections.Values)
            {
                // The "" section gets no header, because its entries come first and need none.
                if (section.Name.Length > 0)
                    content.AppendLine("[" + section.Name + "]");

                foreach (string key in section.GetKeys())
                    content.AppendLine(key + "=" + section.GetString(key));
            }

            File.WriteAllText(mPath, content.ToString());
        }

        /// <summary>
        /// Returns the section, adding an empty one when the file has none of that name.
        /// </summary>
        public ConfigurationSection GetSection(string name)
        {
            // Null is treated as the "" section, the one for entries before any header.
            if (name == null)
                name = string.Empty;

            ConfigurationSection result;
            if (!mSections.TryGetValue(name, out result))
            {
                result = new ConfigurationSection(name);
                mSections.Add(name, result);
            }

            return result;
        }

        public string GetEntryValue(string section, string key)
        {
            return GetSection(section).GetString(key);
        }

        public void SetEntryValue(string section, string key, string value)
        {
            GetSection(section).SetString(key, value);
        }

        readonly string mPath;

        // "" sorts first, so Save writes its entries before any header.
        readonly SortedDictionary<string, ConfigurationSection> mSections =
            new SortedDictionary<string, ConfigurationSection>();
    }
}
