/*
 * Regex helpers that read the value following a prefix in a spec string; each returns null when
 * nothing matches.
 */
using System.Text.RegularExpressions;

namespace Codice.Client.Common.Specs
{
    internal static class ExtractSpecString
    {
        internal static string Extract(
            string spec,
            string prefix)
        {
            // The prefix goes into the pattern as is and the match is not anchored; the value runs
            // to the first '@', so br:/main@rep:r gives /main.
            Regex ParserRegEx = new Regex(prefix + "(?<str>[^@]+)", RegexOptions.Compiled);

            Match match = ParserRegEx.Match(spec);
            if (!match.Success)
                return null;

            return match.Groups["str"].ToString();
        }

        internal static string ExtractExactId(
            string spec,
            string prefix)
        {
            // Anchored at both ends: itemid:42 gives 42, itemid:42x gives null.
            Regex ParserRegEx = new Regex(@"^" + prefix + @"(?<id>[0-9]+)$");

            Match match = ParserRegEx.Match(spec);
            if (!match.Success)
                return null;

            return match.Groups["id"].ToString();
        }

        internal static string ExtractId(
            string spec,
            string prefix)
        {
            // Unanchored: item:itemid:42@rep:r gives 42.
            Regex ParserRegEx = new Regex(prefix + @"(?<id>[0-9]+)");

            Match match = ParserRegEx.Match(spec);
            if (!match.Success)
                return null;

            return match.Groups["id"].ToString();
        }
    }
}
