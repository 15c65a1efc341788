/*
 * Splits a path into its non-empty segments. With a backslash separator a leading drive is
 * dropped, so "C:\a\b" gives [a, b] and "C:" alone gives an empty list; with "/", "/a//b/" also
 * gives [a, b].
 */
namespace Codice.Client.Common.TreeGrouper
{
    using System;
    using System.Collections.Generic;

    public class PathSegments
    {
        public static List<string> GetPathSegments(string fullPath, string pathSeparator)
        {
            List<string> result = new List<string>();

            if (pathSeparator == "\\" && fullPath.Length >= 2 && fullPath[1] == ':')
            {
                if (fullPath.Length == 2)
                    return result;

                fullPath = fullPath.Substring(2);
            }

            // Every character of the separator acts as a split character.
            string[] segments = fullPath.Split(
                pathSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            result.AddRange(segments);
            return result;
        }
    }
}
