using System;
using System.Collections.Generic;
using System.IO;

namespace Codice.Utils
{
    /// <summary>
    /// Looks up the texts of the keys of T in a translation file of the localization directory:
    /// "&lt;fileName&gt;.&lt;culture&gt;.txt" when a culture is given and present, else
    /// "&lt;fileName&gt;.txt". Each line is "Key=Text", with "\n" standing for a line break.
    /// A key with no text, or no file at all, translates to null, so callers show the key's name.
    /// </summary>
    public class LocalizationTranslator<T>
    {
        public LocalizationTranslator(string fileName, string culture)
            : this(LocalizationDirectory.Get(), fileName, culture)
        {
        }

        public LocalizationTranslator(string directory, string fileName, string culture)
        {
            string path = FindFile(directory, fileName, culture);

            if (path != null)
                Load(path, mTexts);
        }

        public string Translate(T key)
        {
            string result;
            if (mTexts.TryGetValue(key.ToString(), out result))
                return result;

            return null;
        }

        static string FindFile(string directory, string fileName, string culture)
        {
            if (!string.IsNullOrEmpty(culture))
            {
                string culturePath = Path.Combine(
                    directory, string.Format("{0}.{1}.txt", fileName, culture));

                if (File.Exists(culturePath))
                    return culturePath;
            }

            string path = Path.Combine(directory, fileName + ".txt");

            return File.Exists(path) ? path : null;
        }

        static void Load(string path, Dictionary<string, string> texts)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                if (separator <= 0)
                    continue;

                texts[line.Substring(0, separator).Trim()] =
                    line.Substring(separator + 1).Replace("\\n", Environment.NewLine);
            }
        }

        readonly Dictionary<string, string> mTexts = new Dictionary<string, string>();
    }
}
