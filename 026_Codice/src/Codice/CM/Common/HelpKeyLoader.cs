/*
 * Reads help text from a plain file in which each entry opens with a line "== key ==" and runs
 * until the next line beginning with "== ". LoadKey and TryLoadKey return the entry's whole body;
 * LoadTitleFromKey and LoadReferenceFromKey return the text between a [title] or [reference] tag
 * pair inside the entry, joined onto one line. Each call opens and scans the file again, with
 * nothing cached.
 */
using System.IO;
using System.Text;

namespace Codice.CM.Common 
{
    public class HelpKeyLoader
    {
        public static string LoadKey(string file, string key)
        {
            string result;
            // A missing key gives a message string instead of an exception, but a missing file
            // still throws from FileStream.
            if (!TryLoadKey(file, key, out result))
                return string.Format("Key [{0}] not found in {1}", key, file);

            return result;
        }

        public static bool TryLoadKey(string file, string key, out string content)
        {
            content = string.Empty;

            // For key "checkin" the header searched for is "== checkin ==".
            string keyStart = KEY_START + key + KEY_END;

            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);

            try
            {
                StringBuilder keyResult = null;
                using (var reader = new StreamReader(fs))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Matched by prefix after leading spaces; seeing the header again restarts
                        // the collected text.
                        if (line.TrimStart().StartsWith(keyStart))
                        {
                            keyResult = new StringBuilder();
                            continue;
                        }

                        if (keyResult == null)
                            continue;

                        // Any trimmed line starting with "== " ends the entry unless it equals the
                        // bare key text, so "== other ==" stops the scan.
                        if (IsDifferentKey(key, line))
                            break;

                        // Trailing spaces and every "^" character are removed from each body line.
                        keyResult.AppendLine(line.TrimEnd().Replace("^", string.Empty));
                    }
                }

                // The header never appeared, so the result is false with empty content.
                if (keyResult == null)
                    return false;

                content = keyResult.ToString();
                return true;
            }
            finally
            {
                fs.Close();
            }
        }

        public static string LoadTitleFromKey(string file,  string key)
        {
            return LoadTagValueFromKey(file, key, TITLE_START, TITLE_END);
        }

        public static string LoadReferenceFromKey(string file, string key)
        {
            return LoadTagValueFromKey(file, key, REFERENCE_START, REFERENCE_END);
        }

        public static string LoadTagValueFromKey(
            string file, string key, string startTag, string endTag)
        {
            string keyStart = KEY_START + key + KEY_END;
            bool bIsKeyfound = false;
            StringBuilder keyResult = null;

            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new StreamReader(fs))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.TrimStart().StartsWith(keyStart))
                        {
                            bIsKeyfound = true;
                            continue;
                        }

                        if (!bIsKeyfound)
                            continue;

                        if (IsDifferentKey(key, line))
                            break;

                        // Collection starts at the line containing startTag, and a later startTag
                        // line restarts it.
                        if (line.Contains(startTag))
                            keyResult = new StringBuilder();

                        if (keyResult == null)
                            continue;

                        keyResult.AppendLine(line);

                        // Stops at the first line with endTag, which may be the same line as
                        // startTag.
                        if (line.Contains(endTag))
                        {
                            break;
                        }
                    }
                }
            }

            // Null when the key or its startTag is absent.
            if (keyResult == null)
                return null;

            return ExtractValue(keyResult.ToString(), startTag, endTag);
        }

        private static string ExtractValue(string inputline, string startTag, string endTag)
        {
            string line = inputline.Trim();

            // The value begins right after the first startTag.
            int iPosStartTag = line.IndexOf(startTag) + startTag.Length;

            int iPosEndTag = line.IndexOf(endTag);
            // Without an endTag the value runs to the end of the text.
            if (iPosEndTag == -1)
                iPosEndTag = line.Length;

            line = line.Substring(iPosStartTag, iPosEndTag - iPosStartTag);

            // Collected lines are rejoined with single spaces, so "[title]Check", "in[/title]"
            // gives "Check in".
            return string.Join(" ",
                line.Split(new string[]{ System.Environment.NewLine },
                    System.StringSplitOptions.RemoveEmptyEntries));
        }

        private static bool IsDifferentKey(string key, string line)
        {
            string strippedLine = line.Trim();

            return strippedLine.StartsWith(KEY_START) && strippedLine != key;
        }

        const string KEY_START = "== ";
        const string KEY_END = " ==";

        const string TITLE_START = "[title]";
        const string TITLE_END = "[/title]";

        const string REFERENCE_START = "[reference]";
        const string REFERENCE_END = "[/reference]";
    }
}
