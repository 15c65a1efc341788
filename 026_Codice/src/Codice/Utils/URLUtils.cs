/*
 * A single shared instance holds a table that maps characters to percent codes. EscapeUrl and
 * UnEscapeUrl apply the table in opposite directions with plain string replacement. A static
 * helper reads a URL from a text file in the application folder.
 */
using System;
using System.Collections.Specialized;
using Codice.Utils;
using System.IO;

namespace Codice.Utils
{
    public class URLUtils
    {
        StringDictionary mCharsToEscapeUrl = new StringDictionary();

        /// <summary>
        /// The constructor is private, so mInstance, returned by Get, is the only instance.
        /// </summary>
        URLUtils()
        {
            InitUrlEncode();
        }

        public static URLUtils Get()
        {
            return mInstance;
        }

        void InitUrlEncode()
        {
            mCharsToEscapeUrl.Add(",", "%2C");
            mCharsToEscapeUrl.Add(" ", "%20");
            mCharsToEscapeUrl.Add("<", "%3c");
            mCharsToEscapeUrl.Add(">", "%3e");
            mCharsToEscapeUrl.Add("#", "%23");
            mCharsToEscapeUrl.Add("{", "%7b");
            mCharsToEscapeUrl.Add("}", "%7d");
            mCharsToEscapeUrl.Add("^", "%5e");
            mCharsToEscapeUrl.Add("~", "%7e");
            mCharsToEscapeUrl.Add("[", "%5b");
            mCharsToEscapeUrl.Add("]", "%5d");
            mCharsToEscapeUrl.Add("`", "%60");
            mCharsToEscapeUrl.Add(";", "%3b");
            mCharsToEscapeUrl.Add("?", "%3f");
            mCharsToEscapeUrl.Add("@", "%40");
            mCharsToEscapeUrl.Add("=", "%3d");
            mCharsToEscapeUrl.Add("&", "%26");
            mCharsToEscapeUrl.Add("$", "%24");
            mCharsToEscapeUrl.Add("'", "%27");
            mCharsToEscapeUrl.Add("/", "%2F");
        }

        public string EscapeUrl(string url)
        {
            if (url == null || url == String.Empty)
                return url;

            // "%" is escaped before the table is applied, so the percent signs that later
            // replacements add are not escaped again: "a b%" becomes "a b%25" and then "a%20b%25".
            url = url.Replace("%", "%25");

            foreach (string key in mCharsToEscapeUrl.Keys)
            {
                url = url.Replace(key, mCharsToEscapeUrl[key]);
            }
            return url;
        }

        public string UnEscapeUrl(string url)
        {
            if (url == null || url == String.Empty)
                return url;

            foreach (string key in mCharsToEscapeUrl.Keys)
            {
                // "%25" is decoded last so that escaped percent signs cannot form new codes:
                // "a%2520" contains no "%20" during this loop and only then becomes "a%20".
                url = url.Replace(mCharsToEscapeUrl[key], key);
            }

            url = url.Replace("%25", "%");
            return url;
        }

        /// <summary>
        /// Returns an empty string both when the file is missing and when it cannot be read.
        /// </summary>
        public static string GetUrlFromConfigFile(string filename) 
        {
            string appPath = ApplicationLocation.GetAppPath();
            string configFile = Path.Combine(appPath, filename);

            if (File.Exists(configFile))
                return TryReadFile(configFile);
            return String.Empty;
        }

        static string TryReadFile(string path)
        {
            try
            {
                // Trim removes surrounding whitespace, such as a trailing newline in the file.
                return File.ReadAllText(path).Trim();
            }
            catch
            {
                return String.Empty;
            }
        }

        static URLUtils mInstance = new URLUtils();
    }
}
