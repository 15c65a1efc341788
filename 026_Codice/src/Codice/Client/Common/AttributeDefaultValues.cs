/*
 * Extracts default values from an attribute comment. It reads the text after the last "default:"
 * marker up to the end of that line. Commas and spaces split that text into values, while
 * double-quoted items stay whole and lose their quotes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Codice.Client.Common
{
    public static class AttributeDefaultValues
    {
        public static string[] Parse(string comment)
        {
            if (String.IsNullOrEmpty(comment))
                return new string[0];

            // LastIndexOf makes the final marker win if the comment has more than one.
            int indexOfDefaults = comment.LastIndexOf(DEFAULT_KEY);

            if (indexOfDefaults == -1)
                return new string[0];

            indexOfDefaults += DEFAULT_KEY.Length;

            // Example: "Status\ndefault: open, \"in progress\", closed" yields ["open", "in
            // progress", "closed"]. Any text on later lines is ignored.
            int indexOfEnter = comment.IndexOf('\n', indexOfDefaults);
            if (indexOfEnter == -1)
                indexOfEnter = comment.Length;

            return CommaSeparatedListToArray(comment.Substring(indexOfDefaults, indexOfEnter - indexOfDefaults).Trim());
        }

        static string[] CommaSeparatedListToArray(string str)
        {
            if (str == String.Empty)
                return new string[0];

            List<string> values = new List<string>();

            // Each match is either a quoted run with no inner quote or a run of characters other
            // than comma and space. So a b,c gives three values.
            MatchCollection matches = Regex.Matches(str, @"(?<value>""[^""]*""|[^, ]+)");

            foreach (Match match in matches)
            {
                string matchValue = RemoveWrappingQuotes(match.Groups["value"].Value.Trim());

                // A quoted empty item "" becomes empty after unwrapping and is dropped.
                if (!String.IsNullOrEmpty(matchValue))
                    values.Add(matchValue);
            }

            return values.ToArray();
        }

        static string RemoveWrappingQuotes(string str)
        {
            if (String.IsNullOrEmpty(str))
                return String.Empty;

            // Quotes are stripped only when the first and last characters are both quotes and the
            // length is over 1, so a lone " is kept as is.
            if (str.Length > 1 && str.IndexOf('\"') == 0 && str.LastIndexOf('\"') == str.Length - 1)
            {
                str = str.Substring(1);
                str = str.Substring(0, str.Length - 1);
            }

            return str;
        }

        const string DEFAULT_KEY = "default:";
    }
}
