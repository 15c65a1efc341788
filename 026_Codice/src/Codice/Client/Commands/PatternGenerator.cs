/*
 * Converts wildcard text into regular expression text: metacharacters are escaped, '?' becomes
 * '.', and stars are expanded.
 */
using System.IO;

namespace Codice.Client.Commands
{
    public static class PatternGenerator
    {
        public static string GetPatternFromWildCardPath(string wildCardPath)
        {
            string format = "^{0}";

            if (wildCardPath[wildCardPath.Length - 1] != Path.DirectorySeparatorChar)
                format += "$";

            return string.Format(format,
                ReplaceRegexCharsExceptWildcard(wildCardPath).Replace("**", ".·").Replace("*", @"[^\\\/]*").Replace("·", "*"));
        }

        public static string ConvertWildcardPatternToRegex(string pattern)
        {
            return ReplaceRegexCharsExceptWildcard(pattern).Replace("*", ".*");
        }

        /// <summary>
        /// The backslash is escaped first, so the backslashes added by later replacements are not
        /// doubled.
        /// </summary>
        static string ReplaceRegexCharsExceptWildcard(string pattern)
        {
            return pattern.Replace(@"\", @"\\")
                .Replace(".", "\\.").Replace("(", "\\(").Replace(")", "\\)")
                .Replace("[", "\\[").Replace("]", "\\]").Replace("{", "\\{").Replace("}", "\\}")
                .Replace("|", "\\|").Replace("#", "\\#").Replace("+", "\\+").Replace("?", ".");
        }
    }
}
