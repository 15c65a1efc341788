/*
 * Tests a file name against a semicolon-separated list of patterns, each a regular expression, a
 * bare extension or a wildcard. Matching ignores case only when the file system is
 * case-insensitive, and the first pattern that matches ends the search.
 */
namespace Codice.Client.Common
{
    using System.Text.RegularExpressions;

    using Codice.Client.Commands;
    using Codice.Utils;

    internal static class ToolExtensionMatcher
    {
        internal static bool IsMatch(string fileName, string allpatterns)
        {
            RegexOptions options = PathHelper.IsCaseInsensitiveFs() ?
                RegexOptions.IgnoreCase : RegexOptions.None;

            string[] patterns = allpatterns.Split(';');

            foreach (string pattern in patterns)
            {
                // Empty pieces, as from a trailing or doubled semicolon, are skipped; this also
                // guarantees that ToRegEx and its helpers get at least one character to index.
                if (string.IsNullOrEmpty(pattern))
                    continue;

                if (Regex.IsMatch(fileName, ToRegEx(pattern), options))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A bare extension such as ".xlsx" becomes the wildcard "*.xlsx" before conversion; a
        /// pattern such as "report*.csv" is converted as it is.
        /// </summary>
        static string ToRegEx(string input)
        {
            if (IsRegex(input))
                return input;

            if (IsExtension(input))
            {
                input = "*" + input;
            }

            return PatternGenerator.GetPatternFromWildCardPath(input);
        }

        static bool IsExtension(string input)
        {
            return input[0] == '.';
        }

        /// <summary>
        /// A pattern counts as a regex if it starts with ^, ends with $ or contains |.
        /// </summary>
        static bool IsRegex(string input)
        {
            if (input[0] == '^')
                return true;

            if (input[input.Length - 1] == '$')
                return true;

            return input.IndexOf('|') > -1;
        }
    }
}
