/*
 * Holds the parsed rules of one side of a filter in separate buckets, so each kind of test can use
 * a suitable lookup. Full paths, names, extensions and directory names sit in dictionaries used as
 * sets; starts-with, ends-with and contains text sit in lists; and regexes sit in their own list.
 * Rules are added one at a time or merged from another Rules, and each add skips entries already
 * present under the comparer given at construction. The starts-with and ends-with lists are also
 * turned, on demand, into distributed rule objects that are cached and reset whenever rules of
 * those kinds are added or merged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Codice.Client.Commands.Matcher
{
    class Rules
    {
        /// <summary>
        /// The comparer drives every dictionary key and list duplicate check, while the
        /// StringComparison is used for prefix and substring tests. Case handling therefore comes
        /// from these two values, not from the rules' text.
        /// </summary>
        internal Rules(
            IEqualityComparer<string> pathComparer,
            StringComparison pathComparison)
        {
            mPathComparer = pathComparer;
            mPathComparison = pathComparison;

            mExtensions = new Dictionary<string, object>(pathComparer);
            mNames = new Dictionary<string, object>(pathComparer);
            mFullPaths = new Dictionary<string, object>(pathComparer);
            mDirectoriesContentByName = new Dictionary<string, object>(pathComparer);
            mStartsWithPaths = new List<string>();
            mEndsWithPaths = new List<string>();
            mExpressions = new List<Regex>();
            mContainsFragments = new List<string>();
        }

        internal Dictionary<string, object> Extensions
        {
            get { return mExtensions; }
        }

        internal Dictionary<string, object> Names
        {
            get { return mNames; }
        }

        internal Dictionary<string, object> FullPaths
        {
            get { return mFullPaths; }
        }

        internal IList<Regex> Expressions
        {
            get { return mExpressions; }
        }

        internal Dictionary<string, object> DirectoriesContentByName
        {
            get { return mDirectoriesContentByName; }
        }

        internal bool ContainsEverythingRule
        {
            get { return mbContainsEverythingRule; }
        }

        internal List<string> ContainsFragments
        {
            get { return mContainsFragments; }
        }

        /// <summary>
        /// True only when every bucket is empty and the everything flag is unset; AddRules uses
        /// this to skip empty sources.
        /// </summary>
        internal bool IsEmpty
        {
            get
            {
                return
                    mFullPaths.Count == 0 &&
                    mNames.Count == 0 &&
                    mExtensions.Count == 0 &&
                    mExpressions.Count == 0 &&
                    mDirectoriesContentByName.Count == 0 &&
                    mStartsWithPaths.Count == 0 &&
                    mEndsWithPaths.Count == 0 &&
                    !mbContainsEverythingRule &&
                    mContainsFragments.Count == 0;
            }
        }

        /// <summary>
        /// Counts everything, regex, contains, extension, name and ends-with rules; full paths,
        /// starts-with paths and directory-content names are left out.
        /// </summary>
        internal bool HasPathIndependentRules
        {
            get
            {
                return
                    (mbContainsEverythingRule ||
                    mExpressions.Count > 0 ||
                    mContainsFragments.Count > 0 ||
                    mExtensions.Count > 0 ||
                    mNames.Count > 0) || mEndsWithPaths.Count > 0;
            }
        }

        public StringComparison PathComparison
        {
            get { return mPathComparison; }
        }

        /// <summary>
        /// Built on the first call and reused until AddStartsWithRule or AddRules resets the field
        /// to null.
        /// </summary>
        internal DistributedStartWithRules GetDistributedStartsWithPaths()
        {
            if (mDistributedStartsWithPaths == null)
                mDistributedStartsWithPaths = DistributedStartWithRules.Build(
                    mStartsWithPaths,
                    mPathComparer,
                    mPathComparison);

            return mDistributedStartsWithPaths;
        }

        internal DistributedEndsWithRules GetDistributedEndsWithPaths()
        {
            if (mDistributedEndsWithPaths == null)
                mDistributedEndsWithPaths = DistributedEndsWithRules.Build(
                    mEndsWithPaths,
                    mPathComparer,
                    mPathComparison);

            return mDistributedEndsWithPaths;
        }

        /// <summary>
        /// Normalises path to end in '/', so "/src" becomes "/src/", then reports whether any full
        /// path or any other starts-with path lies under it. With the full path "/src/a.cs", "/src"
        /// gives true. A starts-with entry equal to "/src/" under == is skipped, so only deeper
        /// entries such as "/src/lib/" count.
        /// </summary>
        internal bool HasPathRulesStartingWith(string path)
        {
            path = GetDirectoryPath(path);

            foreach (string fullPath in mFullPaths.Keys)
            {
                if (fullPath.StartsWith(path, mPathComparison))
                    return true;
            }

            foreach (string startWithPath in mStartsWithPaths)
            {
                if (startWithPath == path)
                    continue;

                if (startWithPath.StartsWith(path, mPathComparison))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Merges another Rules into this one, using this object's comparer for duplicate checks.
        /// The cached distributed sets are reset only when the source brings starts-with or
        /// ends-with entries.
        /// </summary>
        internal void AddRules(Rules rules)
        {
            if (rules.IsEmpty)
                return;

            mbContainsEverythingRule |= rules.mbContainsEverythingRule;

            AddNonDuplicatedRules(rules.mFullPaths, mFullPaths);
            AddNonDuplicatedRules(rules.mNames, mNames);
            AddNonDuplicatedRules(rules.mExtensions, mExtensions);
            AddNonDuplicatedRules(rules.mStartsWithPaths, mStartsWithPaths);
            AddNonDuplicatedRules(rules.mEndsWithPaths, mEndsWithPaths);
            AddNonDuplicatedRules(rules.mDirectoriesContentByName, mDirectoriesContentByName);
            AddNonDuplicatedRules(rules.mExpressions, mExpressions);
            AddNonDuplicatedRules(rules.mContainsFragments, mContainsFragments);

            if (rules.mEndsWithPaths.Count > 0)
                mDistributedEndsWithPaths = null;

            if (rules.mStartsWithPaths.Count > 0)
                mDistributedStartsWithPaths = null;
        }

        internal void AddEverythingRule()
        {
            mbContainsEverythingRule = true;
        }

        internal void AddFullPathRule(string path)
        {
            AddNonDuplicatedRule(path, mFullPaths);
        }

        internal void AddNameRule(string name)
        {
            AddNonDuplicatedRule(name, mNames);
        }

        internal void AddExtensionRule(string extension)
        {
            AddNonDuplicatedRule(extension, mExtensions);
        }

        internal void AddDirectoryContentByNameRule(string name)
        {
            AddNonDuplicatedRule(name, mDirectoriesContentByName);
        }

        internal void AddStartsWithRule(string rule)
        {
            AddNonDuplicatedRule(rule, mStartsWithPaths);
            mDistributedStartsWithPaths = null;
        }

        internal void AddEndsWithRule(string rule)
        {
            AddNonDuplicatedRule(rule, mEndsWithPaths);
            mDistributedEndsWithPaths = null;
        }

        internal void AddRegexRule(Regex exp)
        {
            AddNonDuplicatedRule(exp, mExpressions);
        }

        internal void AddContainsRule(string rule)
        {
            AddNonDuplicatedRule(rule, mContainsFragments);
        }

        /// <summary>
        /// The object value is unused; the dictionary serves as a set keyed by the path comparer.
        /// </summary>
        void AddNonDuplicatedRule(string rule, Dictionary<string, object> rules)
        {
            if (rules.ContainsKey(rule))
                return;

            rules.Add(rule, null);
        }

        /// <summary>
        /// Linear scan with the path comparer; insertion order is kept and the first of any equal
        /// entries wins.
        /// </summary>
        void AddNonDuplicatedRule(string rule, IList<string> rules)
        {
            foreach (string eRule in rules)
            {
                if (mPathComparer.Equals(eRule, rule))
                    return;
            }

            rules.Add(rule);
        }

        /// <summary>
        /// Regexes count as duplicates when their pattern text is equal, whatever their options,
        /// and the one added first is kept.
        /// </summary>
        void AddNonDuplicatedRule(Regex rule, IList<Regex> rules)
        {
            string ruleAsString = rule.ToString();

            foreach (Regex eRule in rules)
            {
                if (eRule.ToString().Equals(ruleAsString))
                    return;
            }

            rules.Add(rule);
        }

        void AddNonDuplicatedRules(
            Dictionary<string, object> rulesToAdd,
            Dictionary<string, object> rules)
        {
            foreach (string rule in rulesToAdd.Keys)
            {
                AddNonDuplicatedRule(rule, rules);
            }
        }

        void AddNonDuplicatedRules(
            IList<string> rulesToAdd,
            IList<string> rules)
        {
            foreach (string rule in rulesToAdd)
            {
                AddNonDuplicatedRule(rule, rules);
            }
        }

        void AddNonDuplicatedRules(
            IList<Regex> rulesToAdd,
            IList<Regex> rules)
        {
            foreach (Regex rule in rulesToAdd)
            {
                AddNonDuplicatedRule(rule, rules);
            }
        }

        /// <summary>
        /// Null or empty maps to the root "/", which every rooted path starts with.
        /// </summary>
        static string GetDirectoryPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return DIR_SEPARATOR.ToString();

            return path[path.Length - 1] != DIR_SEPARATOR ?
                path + DIR_SEPARATOR : path;
        }

        const char DIR_SEPARATOR = '/';

        /// <summary>
        /// Set by AddEverythingRule or by a merge, and never cleared.
        /// </summary>
        bool mbContainsEverythingRule = false;

        Dictionary<string, object> mExtensions;
        Dictionary<string, object> mNames;
        Dictionary<string, object> mFullPaths;
        Dictionary<string, object> mDirectoriesContentByName;

        List<string> mStartsWithPaths;
        List<string> mEndsWithPaths;
        IList<Regex> mExpressions;
        List<string> mContainsFragments;
        /// <summary>
        /// Lazily built caches; null means the next Get call rebuilds them from the current list.
        /// </summary>
        DistributedStartWithRules mDistributedStartsWithPaths;
        DistributedEndsWithRules mDistributedEndsWithPaths;

        IEqualityComparer<string> mPathComparer;
        StringComparison mPathComparison;
    }
}
