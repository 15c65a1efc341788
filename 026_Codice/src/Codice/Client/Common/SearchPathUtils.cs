/*
 * Decides whether an element name matches a search pattern, using one of three modes chosen from
 * the pattern itself: quoted exact match, "*." extension match or substring match. Comparisons
 * ignore case on Windows and are case-sensitive ordinal elsewhere.
 */
using System;
using System.IO;

using Codice.Utils;

namespace Codice.Client.Common
{
    public class SearchPathUtils
    {
        public static bool IsMatch(string elementName, string pattern)
        {
            switch (GetMatchMode(pattern))
            {
                case MatchMode.Default:
                    return IsDefaultMatch(elementName, pattern);
                case MatchMode.Exact:
                    return IsDefaultExactMatch(elementName, pattern);
                case MatchMode.Extension:
                    return IsExtensionMatch(elementName, pattern);
                default:
                    return false;
            }
        }

        static bool IsExtensionMatch(string elementName, string pattern)
        {
            // LastIndexOf finds the '*', so adding 1 keeps the dot: "*.cs" gives ".cs", which
            // equals Path.GetExtension("Main.cs").
            string strExtension =
                pattern.Substring(pattern.LastIndexOf(EXTENSION_PATTERN) + 1);

            string elementExtension = Path.GetExtension(elementName);
            return mStringComparer.Compare(elementExtension, strExtension) == 0;
        }

        static bool IsDefaultExactMatch(string elementName, string pattern)
        {
            // Strips the surrounding quotes, so "\"a.txt\"" becomes a.txt, which must equal the
            // whole name.
            string exactPattern = pattern.Substring(1, pattern.Length - 2);
            return mStringComparer.Compare(exactPattern, elementName) == 0;
        }

        static bool IsDefaultMatch(string elementName, string pattern)
        {
            return elementName.IndexOf(pattern, mStringComparison) >= 0;
        }

        static MatchMode GetMatchMode(string pattern)
        {
            // The quote test runs first, so a quoted "*.cs" is matched literally. A lone quote
            // character is too short for this test and falls through to substring matching.
            if (pattern.Length > 1 && pattern.StartsWith("\"") && pattern.EndsWith("\""))
            {
                return MatchMode.Exact;
            }
            else if (pattern.Contains(EXTENSION_PATTERN))
            {
                return MatchMode.Extension;
            }

            return MatchMode.Default;
        }

        static StringComparison mStringComparison = PlatformIdentifier.IsWindows() ?
            StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        static StringComparer mStringComparer = PlatformIdentifier.IsWindows() ?
            StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
        static string EXTENSION_PATTERN = "*.";
    }
}
