/*
 * Matches text against a user pattern with case-insensitive regular expressions. The constructor
 * converts the wildcard pattern with PatternGenerator and then chooses how to anchor it. Once
 * built, the compiled regex and the original pattern never change.
 */
using System.Text.RegularExpressions;

using Codice.Utils;
using Codice.Client.Commands;

namespace Codice.Client.Common
{
    /// <summary>
    /// Provides the back-lib functionality of case-insensitive regular expression matching.
    /// Users provide a pattern containing *? wildcards, and we'll match those patterns as regex expression.
    /// </summary>
    public class CaseInsensitiveRegExpMatcher
    {
        private Regex mRegex;
        private string mPattern;

        public CaseInsensitiveRegExpMatcher(string userPattern)
        {
            CodiceAssert.IsNotNull(userPattern, "User pattern cannot be null");

            mPattern = userPattern;

            // The anchoring is chosen in SetupRegexPattern and is fixed for the lifetime of the
            // matcher.
            string regexPattern = SetupRegexPattern(userPattern);

            mRegex = new Regex(
                regexPattern,
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        public string Pattern { get { return mPattern; } }

        public bool Matches(string input)
        {
            // An unanchored pattern matches anywhere in the input. Passing a null input makes
            // Regex.IsMatch throw.
            return mRegex.IsMatch(input);
        }

        /// <summary>
        /// Checks run in order on the converted pattern. Quotes at both ends are stripped and the
        /// result is anchored with ^ and $: "abc" quoted gives ^abc$. A pattern containing * or ?
        /// is anchored at both ends: a*b gives ^a*b$. A pattern with only a leading quote is
        /// anchored at the start only. Anything else is returned unchanged.
        /// </summary>
        private string SetupRegexPattern(string userPattern)
        {
            string regexPattern = PatternGenerator.ConvertWildcardPatternToRegex(userPattern);

            //"texto" -> ^texto$ (exact match)
            if (IsExactMatch(regexPattern))
                return SetupExactMatch(regexPattern);

            //texto -> texto + ^,$ (Partial match)
            if (ContainsWildcards(regexPattern))
            {
                return SetupWildcardMatch(regexPattern);
            }

            //"texto -> texto + ^ (Partial exact match)
            if (IsPartialExactMatch(regexPattern))
                return SetupPartialExactMatch(regexPattern);

            return regexPattern;
        }

        private static bool IsExactMatch(string pattern)
        {
            // A lone quote character has length 1 and fails this check and the partial check, so
            // it is returned unchanged as a literal.
            return pattern.StartsWith("\"") && pattern.EndsWith("\"") && pattern.Length >= 2;
        }

        private static string SetupExactMatch(string pattern)
        {
            string aux = pattern.Substring(1, pattern.Length - 2);
            return "^" + aux + "$";
        }

        private static bool ContainsWildcards(string pattern)
        {
            return pattern.IndexOf('*') >= 0 || pattern.IndexOf('?') >= 0;
        }

        private static string SetupWildcardMatch(string pattern)
        {
            // "*xxx*" -> ^text$ (Exact match)
            string check = SurroundWithQuotes(pattern);

            return SetupExactMatch(check);
        }

        private static string SurroundWithQuotes(string pattern)
        {
            string result = pattern;

            // Each end is checked on its own, so a pattern that already starts with a quote gets
            // only the closing one.
            if (!pattern.StartsWith("\""))
                result = "\"" + result;

            if (!pattern.EndsWith("\""))
                result = result + "\"";

            return result;
        }

        private static bool IsPartialExactMatch(string pattern)
        {
            return pattern.StartsWith("\"") && pattern.Length >= 2;
        }

        /// <summary>
        /// Drops the leading quote and anchors the start only; the match may run on past the end of
        /// the text.
        /// </summary>
        private static string SetupPartialExactMatch(string pattern)
        {
            return "^" + pattern.Substring(1, pattern.Length - 1);
        }
    }
}
