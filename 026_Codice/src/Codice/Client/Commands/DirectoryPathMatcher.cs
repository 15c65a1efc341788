/*
 * Decides whether a directory path falls under a filter's match rules or its exception rules by
 * comparing the lengths of the longest starts-with rule each set has for the path. Each lookup
 * runs at most once per instance and is cached, so either public method may be called first and
 * repeated cheaply. On equal lengths the exception wins: ExceptionDirectoryPathMatches returns
 * true and RegularDirectoryPathMatches returns false.
 */
using Codice.Client.Commands.Matcher;

namespace Codice.Client.Commands
{
    class DirectoryPathMatcher
    {
        internal DirectoryPathMatcher(string fullPath, Rules exceptions, Rules matches)
        {
            mFullPath = fullPath;

            mExceptions = exceptions.GetDistributedStartsWithPaths();
            mMatches = matches.GetDistributedStartsWithPaths();
        }

        internal bool ExceptionDirectoryPathMatches()
        {
            if (mExceptionRuleLength == NOT_CALCULATED)
                mExceptionRuleLength = ExceptionMatch();

            if (mExceptionRuleLength == NOT_FOUND)
                return false;

            if (mMatchRuleLength == NOT_CALCULATED)
                mMatchRuleLength = RegularMatch();

            // Example: exception "/src/bin" (length 8) against match "/src" (length 4) gives true;
            // a match side of NOT_FOUND (-1) loses to any found exception, and an empty exception
            // rule (length 0) never matches.
            return mExceptionRuleLength > 0 && mExceptionRuleLength >= mMatchRuleLength;
        }

        internal bool RegularDirectoryPathMatches()
        {
            if (mMatchRuleLength == NOT_CALCULATED)
                mMatchRuleLength = RegularMatch();

            if (mMatchRuleLength == NOT_FOUND)
                return false;

            if (mExceptionRuleLength == NOT_CALCULATED)
                mExceptionRuleLength = ExceptionMatch();

            // Strictly greater, so a tie with an equally long exception rule makes the path not
            // match.
            return mMatchRuleLength > 0 && mMatchRuleLength > mExceptionRuleLength;
        }

        int ExceptionMatch()
        {
            string longestRule = mExceptions.GetLongestRuleForPath(mFullPath);

            if (longestRule == null)
                return NOT_FOUND;

            return longestRule.Length;
        }

        int RegularMatch()
        {
            string longestRule = mMatches.GetLongestRuleForPath(mFullPath);

            if (longestRule == null)
                return NOT_FOUND;

            return longestRule.Length;
        }

        int mExceptionRuleLength = NOT_CALCULATED;
        int mMatchRuleLength = NOT_CALCULATED;
        readonly string mFullPath;

        readonly DistributedStartWithRules mExceptions;
        readonly DistributedStartWithRules mMatches;

        /// <summary>
        /// Both sentinels sit below any real rule length: -2 marks a lookup not yet run and -1 a
        /// lookup that found no rule.
        /// </summary>
        const int NOT_CALCULATED = -2;
        const int NOT_FOUND = -1;
    }
}
