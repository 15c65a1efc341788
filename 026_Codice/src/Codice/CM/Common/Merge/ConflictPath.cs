/*
 * Builds and reads the name-conflict prefixes used to rename a path whose name is taken.
 * GetNotUsedPath keeps asking an ICheckPathInUse whether the candidate is in use. On each hit it
 * swaps the previous prefix on the last name for the next one, so a.txt becomes
 * (name_conflict)_a.txt, then (name_conflict(1))_a.txt, then (name_conflict(2))_a.txt.
 * GetCleanName removes these prefixes, and IsSmallerPathInUse orders names by the number in their
 * prefix. The cleaning regex is built on first use and kept in a static field.
 */
using System;
using System.Text.RegularExpressions;

namespace Codice.CM.Common.Merge
{
    public class ConflictPath
    {
        public const string FIRST_PATH_IN_USE_PREFFIX = "(name_conflict)_";
        public const string OTHER_PATH_IN_USE_PREFFIX_FORMAT = "(name_conflict({0}))_";

        /// <summary>
        /// Supplied by the caller; GetNotUsedPath queries it once per candidate and uses its
        /// separator to find the last name of the path.
        /// </summary>
        public interface ICheckPathInUse
        {
            bool IsPathInUse(string path);
            string GetPathSeparator();
        }

        public static string GetNotUsedPath(string path, ICheckPathInUse checker)
        {
            // count selects the prefix for the next candidate and grows only when a candidate is
            // taken, so an input path that is not in use comes back unchanged.
            int count = 0;
            while (checker.IsPathInUse(path))
                path = GetNewPathCandidateNotUsed(path, checker.GetPathSeparator(), count++);

            return path;
        }

        public static string GetCleanName(string name)
        {
            return GetPathInUsePreffixRegex().Replace(name, string.Empty);
        }

        public static bool IsFirstPathInUse(string name)
        {
            return name.StartsWith(FIRST_PATH_IN_USE_PREFFIX);
        }

        /// <summary>
        /// True when the candidate's prefix number is lower. No prefix counts as -1, the first
        /// prefix as 0 and (name_conflict(n))_ as n, so (name_conflict)_a is smaller than
        /// (name_conflict(2))_a.
        /// </summary>
        public static bool IsSmallerPathInUse(string nameInUse, string nameInUseCandidate)
        {
            return GetPathInUseNumber(nameInUseCandidate) <
                   GetPathInUseNumber(nameInUse);
        }

        static int GetPathInUseNumber(string nameInUseCandidate)
        {
            if (nameInUseCandidate.StartsWith(FIRST_PATH_IN_USE_PREFFIX))
                return 0;

            // Escapes the parentheses of the format and puts a named digit group where {0} was,
            // giving ^\(name_conflict\((?<prefix>[0-9]+)\)\)_; names matching neither prefix get
            // -1.
            Match match = Regex.Match(
                nameInUseCandidate,
                string.Format("^" + OTHER_PATH_IN_USE_PREFFIX_FORMAT.Replace(
                    "(", "\\(").Replace(")", "\\)"),
                    "(?<prefix>[0-9]+)"));

            if (!match.Success)
                return -1;

            int count;
            if (!int.TryParse(match.Groups["prefix"].Value, out count))
                return -1;

            return count;
        }

        /// <summary>
        /// Uses / as the separator.
        /// </summary>
        public static string GetNewPathCandidateNotUsed(
            string path, int count)
        {
            return GetNewPathCandidateNotUsed(path, "/", count);
        }

        static Regex GetPathInUsePreffixRegex()
        {
            if (mPathInUsePreffixRegex == null)
            {
                mPathInUsePreffixRegex = new Regex(
                    string.Format("^({0})|({1})",
                    FIRST_PATH_IN_USE_PREFFIX.Replace("(", "\\(").Replace(")", "\\)"),
                    string.Format(
                        OTHER_PATH_IN_USE_PREFFIX_FORMAT,
                        "\\d+").Replace("(", "\\(").Replace(")", "\\)")),
                    RegexOptions.Compiled);
            }

            return mPathInUsePreffixRegex;
        }

        static string GetNewPathCandidateNotUsed(string path, string separator, int count)
        {
            // A path without the separator is a bare name and gets the prefix directly; otherwise
            // only its last name is prefixed and rejoined with the parent.
            if (path.IndexOf(separator) == -1)
            {
                return DoGetName(path, count);
            }

            string parent = MergePathOperations.GetParent(path, separator);
            string name = GetName(path, separator, count);
            return MergePathOperations.CombinePath(parent, name, separator);
        }

        static string GetName(string path, string separator, int count)
        {
            string name = MergePathOperations.GetName(path, separator);
            return DoGetName(name, count);
        }

        /// <summary>
        /// Strips the previous step's prefix before adding the current one, so prefixes do not pile
        /// up: with count 1, (name_conflict)_a.txt loses (name_conflict)_ and becomes
        /// (name_conflict(1))_a.txt. With count 0, GetPreffix(-1) also yields the first prefix.
        /// </summary>
        static string DoGetName(string name, int count)
        {
            string preffix = GetPreffix(count - 1);
            if (name.StartsWith(preffix))
                name = name.Substring(preffix.Length);

            return string.Format("{0}{1}", GetPreffix(count), name);
        }

        static string GetPreffix(int count)
        {
            return count <= 0 ? FIRST_PATH_IN_USE_PREFFIX : string.Format(
                OTHER_PATH_IN_USE_PREFFIX_FORMAT, count);
        }

        static Regex mPathInUsePreffixRegex = null;
    }
}
