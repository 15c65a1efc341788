/*
 * Holds two rule sets for path filtering, plain matches and '!'-prefixed exceptions. Each added
 * rule goes to one of them through a RuleExtractor built with the case option. AddFilter merges
 * another filter's sets into these. ContainsExceptionsUnder reports whether an exception could
 * apply at or below a given path.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.Matcher;

namespace Codice.Client.Commands.Matcher
{
    public class Filter
    {
        /// <summary>
        /// This character is allowed at the start of an rule, and defines it's an exception.
        /// </summary>
        public const char NEGATION_PREFFIX = '!';

        public Filter(IEqualityComparer<string> pathComparer, StringComparison pathComparison, bool bMatchIgnoringCase)
        {
            mMatches = new Rules(pathComparer, pathComparison);
            mExceptions = new Rules(pathComparer, pathComparison);

            mRuleExtractor = new RuleExtractor(bMatchIgnoringCase);
        }

        internal Rules Matches
        {
            get { return mMatches; }
        }

        internal Rules Exceptions
        {
            get { return mExceptions; }
        }

        public bool IsEmpty
        {
            get { return mMatches.IsEmpty && mExceptions.IsEmpty; }
        }

        public bool ContainsExceptionsUnder(string path)
        {
            if (mExceptions.IsEmpty)
                return false;

            // When this is set the answer is true for every path, without looking at path
            // prefixes.
            if (mExceptions.HasPathIndependentRules)
                return true;

            return mExceptions.HasPathRulesStartingWith(path);
        }

        /// <summary>
        /// Null and empty rules are ignored, and so is a bare "!", which is empty once its prefix
        /// is removed; "!bin" is stored as "bin" among the exceptions.
        /// </summary>
        public void AddRule(string rule)
        {
            if (string.IsNullOrEmpty(rule))
                return;

            if (rule[0] != NEGATION_PREFFIX)
            {
                mRuleExtractor.ExtractRule(rule, mMatches);
                return;
            }

            rule = rule.Substring(1);

            if (string.IsNullOrEmpty(rule))
                return;

            mRuleExtractor.ExtractRule(rule, mExceptions);
        }

        public void AddFilter(Filter filter)
        {
            // A null or empty source filter leaves both sets unchanged; otherwise matches merge
            // into matches and exceptions into exceptions.
            if (filter == null || filter.IsEmpty)
                return;

            mMatches.AddRules(filter.Matches);
            mExceptions.AddRules(filter.Exceptions);
        }

        Rules mMatches;
        Rules mExceptions;
        RuleExtractor mRuleExtractor;
    }
}
