/*
 * Tags a path for case-insensitive handling by prepending a fixed prefix; detection is an ordinal,
 * case-sensitive prefix match.
 */
using System;

namespace Codice.CM.Common
{
    public static class IgnoreCaseRevSpecPath
    {
        public static bool IsIgnoreCasePath(string path)
        {
            return path.StartsWith(IGNORE_CASE_PREFFIX, StringComparison.Ordinal);
        }

        /// <summary>
        /// Drops the prefix length without checking, so call only after IsIgnoreCasePath returns
        /// true.
        /// </summary>
        public static string CleanIgnoreCasePath(string path)
        {
            return path.Substring(IGNORE_CASE_PREFFIX.Length);
        }

        public static string ConvertToIgnoreCasePath(string path)
        {
            return IGNORE_CASE_PREFFIX + path;
        }

        private const string IGNORE_CASE_PREFFIX = "[ignorecase]";
    }
}
