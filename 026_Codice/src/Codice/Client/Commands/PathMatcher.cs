/*
 * Decides whether a server path is selected by a filter by testing it against the filter's
 * including rules and its exception rules. An exact full-path include wins at once. After that,
 * any exception hit rejects the path, and only then are the including rules tried, ending with
 * their regexes. Each helper returns false straight away when its bucket is empty, and comparisons
 * follow the comparer and StringComparison held by each Rules.
 */
using System;
using System.IO;

using Codice.Client.Commands.Matcher;

namespace Codice.Client.Commands
{
    public static class PathMatcher
    {
        /// <summary>
        /// With the include full path "/src/a.cs" and the exception extension ".cs", "/src/a.cs" is
        /// selected because the full-path check comes first, while "/src/b.cs" is rejected by the
        /// extension exception.
        /// </summary>
        public static bool Match(
            Filter filter,
            string serverPath)
        {
            if (string.IsNullOrEmpty(serverPath))
                return false;

            if (filter == null || filter.IsEmpty)
                return false;

            Rules includingRules = filter.Matches;
            Rules excludingRules = filter.Exceptions;

            DirectoryPathMatcher directoryPathMatcher =
                new DirectoryPathMatcher(serverPath, excludingRules, includingRules);

            if (MatchFullPath(includingRules, serverPath))
                return true;

            if (MatchFullPath(excludingRules, serverPath))
                return false;

            if (MatchName(excludingRules, serverPath))
                return false;

            if (directoryPathMatcher.ExceptionDirectoryPathMatches())
                return false;

            // An everything exception rejects every path not already selected by an exact
            // full-path include.
            if (excludingRules.ContainsEverythingRule)
                return false;

            if (MatchDirectoryNameContent(excludingRules, serverPath,
                DIR_SEPARATOR)) return false;

            if (MatchContainsFragment(excludingRules, serverPath))
                return false;

            if (MatchEndsWithPaths(excludingRules, serverPath))
                return false;

            if (MatchExtension(excludingRules, serverPath))
                return false;

            if (MatchExpresion(excludingRules, serverPath))
                return false;

            // Reached only when no exception matched.
            if (includingRules.ContainsEverythingRule)
                return true;

            if (MatchName(includingRules, serverPath))
                return true;

            if (directoryPathMatcher.RegularDirectoryPathMatches())
                return true;

            if (MatchDirectoryNameContent(includingRules, serverPath,
                DIR_SEPARATOR)) return true;

            if (MatchContainsFragment(includingRules, serverPath))
                return true;

            if (MatchEndsWithPaths(includingRules, serverPath))
                return true;

            if (MatchExtension(includingRules, serverPath))
                return true;

            return MatchExpresion(includingRules, serverPath);
        }

        static bool MatchFullPath(Rules rules, string serverPath)
        {
            if (rules.FullPaths.Count == 0)
                return false;

            return rules.FullPaths.ContainsKey(serverPath);
        }

        /// <summary>
        /// Takes the text from the first separator to the last, splits it and tests each non-empty
        /// folder name. "/src/bin/a.dll" yields "src" and "bin" and so matches the directory rule
        /// "bin", while the file name itself is not tested. A path without any separator is tested
        /// whole.
        /// </summary>
        static bool MatchDirectoryNameContent(
            Rules rules, string serverPath, char pathSeparator)
        {
            if (rules.DirectoriesContentByName.Count == 0)
                return false;

            string serverParentPath = GetParentPath(serverPath, pathSeparator);

            if (string.IsNullOrEmpty(serverParentPath))
                return false;

            string[] serverParentPathSegments = serverParentPath.Split(pathSeparator);

            foreach (string segment in serverParentPathSegments)
            {
                if (string.IsNullOrEmpty(segment))
                    continue;

                if (rules.DirectoriesContentByName.ContainsKey(segment))
                    return true;
            }

            return false;
        }

        static bool MatchContainsFragment(Rules rules, string serverPath)
        {
            if (rules.ContainsFragments.Count == 0)
                return false;

            foreach (string fragment in rules.ContainsFragments)
            {
                if (serverPath.IndexOf(fragment, rules.PathComparison) >= 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// For "/src/bin/a.dll" the first slash is at 0 and the last at 8, giving "/src/bin/". For
        /// "/a.dll" it gives "/", which holds no names to test.
        /// </summary>
        static string GetParentPath(string serverPath, char pathSeparator)
        {
            int firstSlash = serverPath.IndexOf(pathSeparator);
            int lastSlash = serverPath.LastIndexOf(pathSeparator);

            if (firstSlash < 0)
                return serverPath;

            return serverPath.Substring(firstSlash, lastSlash - firstSlash + 1);
        }

        /// <summary>
        /// Path.GetFileName takes the text after the last separator, and that name is looked up
        /// with the rules' comparer.
        /// </summary>
        static bool MatchName(Rules rules, string serverPath)
        {
            if (rules.Names.Count == 0)
                return false;

            string serverName = string.Empty;

            try
            {
                serverName = Path.GetFileName(serverPath);
            }
            catch (ArgumentException)
            {
                // Ignore erroneous paths that contain wrong characters
                return false;
            }

            return rules.Names.ContainsKey(serverName);
        }

        /// <summary>
        /// Path.GetExtension keeps the leading dot, for example ".cs" for "/src/a.cs", which
        /// matches the keys RuleExtractor stores. A path with no extension yields an empty string
        /// and no match.
        /// </summary>
        static bool MatchExtension(Rules rules, string serverPath)
        {
            if (rules.Extensions.Count == 0)
                return false;

            string ext = string.Empty;

            try
            {
                ext = Path.GetExtension(serverPath);
            }
            catch (ArgumentException)
            {
                // Ignore erroneous paths that contain wrong characters
                return false;
            }

            if (string.IsNullOrEmpty(ext))
                return false;

            return rules.Extensions.ContainsKey(ext);
        }

        /// <summary>
        /// Each regex runs against the whole server path; case handling was fixed when the regex
        /// was built.
        /// </summary>
        static bool MatchExpresion(Rules rules, string serverPath)
        {
            if (rules.Expressions.Count == 0)
                return false;

            foreach (System.Text.RegularExpressions.Regex expr in rules.Expressions)
            {
                if (expr.IsMatch(serverPath))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the other helpers, this one skips the empty-list check and asks Rules for the
        /// cached distributed set, which is built on first use.
        /// </summary>
        static bool MatchEndsWithPaths(Rules rules, string serverPath)
        {
            DistributedEndsWithRules distributedRules = rules.GetDistributedEndsWithPaths();

            return distributedRules.Match(serverPath);
        }

        const char DIR_SEPARATOR = '/';
    }
}
