/*
 * Runs the triggers configured for one event against a TriggerExecutionBlock, in array order,
 * stopping at the first one that throws since nothing here catches. The server entry point passes
 * fail-on-missing along with the caller's timeout and run mode; the client one passes false, -1
 * and RunBy.Client. Before each run the trigger's comma-separated filter is checked. Its "rep:"
 * entries must match the repository name. Its remaining wildcard entries must match either the
 * block's filter field or some input lines, and in the latter case only those lines are passed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Codice.CM.Common;

namespace Codice.CM.Triggers
{
    public static class TriggerRunner
    {
        /// <summary>
        /// Decides how ExecuteTrigger treats process triggers: CloudServer allows only web
        /// triggers, while CloudServerWithRegularTriggers also allows those prefixed
        /// "internaltrigger ".
        /// </summary>
        public enum RunBy
        {
            Server,
            Client,
            CloudServer,
            CloudServerWithRegularTriggers,
        }

        private class RegExMatch
        {
            RegExMatch() { }

            internal static bool Match(string input, string pattern)
            {
                return Regex.IsMatch(input, ToRegEx(pattern));
            }

            /// <summary>
            /// Turns a wildcard into a regex, escaping '.' first because otherwise the dots
            /// produced for '*' and '?' would be escaped too. Other regex characters pass through,
            /// and Regex.IsMatch is not anchored, so "*.cs" becomes ".*\.cs" and also matches
            /// "a.cs.bak".
            /// </summary>
            internal static string ToRegEx(string input)
            {
                return input
                    .Replace(".", @"\.")
                    .Replace("*", ".*")
                    .Replace("?", ".");
            }
        }

        const string REP_FILTER_PREFIX = "rep:";
        const string COMMA = ",";
        const string ESCAPED_COMMA = "\\,";
        /// <summary>
        /// Escaped commas are swapped for this marker before splitting and restored afterwards as
        /// plain commas, so "a\,b,c" yields the filters "a,b" and "c".
        /// </summary>
        const string ESCAPED_COMMA_REPLACEMENT = "_@#@_COMMA_@#@_";
        const string REPOSITORY_WILDCARD = "*";

        public static void ExecuteServerSideTriggers(
            EnumTriggerEventType eventType,
            TriggerInfo[] triggers,
            TriggerExecutionBlock block,
            int timeoutMilliseconds,
            RunBy runBy,
            HumanReadableMessage humanReadableMessage)
        {
            ExecuteTriggers(
                eventType,
                triggers,
                block,
                true,
                timeoutMilliseconds,
                runBy,
                humanReadableMessage);
        }

        public static void ExecuteClientSideTriggers(
            EnumTriggerEventType eventType,
            TriggerInfo[] triggers,
            TriggerExecutionBlock block,
            HumanReadableMessage humanReadableMessage)
        {
            ExecuteTriggers(
                eventType,
                triggers,
                block,
                false,
                -1,
                RunBy.Client,
                humanReadableMessage);
        }

        static void ExecuteTriggers(
            EnumTriggerEventType eventtype,
            TriggerInfo[] triggers,
            TriggerExecutionBlock block,
            bool bFailOnMissing,
            int timeoutMilliseconds,
            RunBy runBy,
            HumanReadableMessage humanReadableMessage)
        {
            foreach (TriggerInfo trigger in triggers)
            {
                List<string> input = new List<string>(block.Input);

                if (!FilterInput(trigger.Filter, input, block.TriggerFilter, block.RepName))
                    continue;

                TriggerProcess.ExecuteTrigger(
                    eventtype,
                    trigger,
                    input,
                    block.Variables,
                    block.TriggerVariables,
                    bFailOnMissing,
                    timeoutMilliseconds,
                    runBy,
                    humanReadableMessage);
            }
        }

        static bool FilterInput(
            string filterString,
            List<string> inputList,
            string fieldToFilter,
            string repName)
        {
            // No filter means the trigger runs with the full input.
            if (string.IsNullOrEmpty(filterString))
                return true;

            List<string> filters = GetIndividualFilters(filterString);

            if (!MatchesRepositoryFilter(filters, repName))
                return false;

            // A match on the block's filter field, or a filter made only of "rep:" entries, keeps
            // the full input.
            if (MatchesAnyNonRepositoryFilter(filters, fieldToFilter))
                return true;

            // Otherwise the trigger runs only if some input lines match, and its input list is
            // narrowed to those lines. Each trigger gets its own copy of the list.
            return RemoveMatchingInputs(filters, inputList);
        }

        static List<string> GetIndividualFilters(string filterString)
        {
            string escapedCommasReplaced = filterString.Replace(
                ESCAPED_COMMA, ESCAPED_COMMA_REPLACEMENT);

            string[] splittedFilters = escapedCommasReplaced.Split(
                new[] { COMMA }, StringSplitOptions.RemoveEmptyEntries);

            List<string> filters = new List<string>();

            foreach (string filter in splittedFilters)
            {
                // Entries are trimmed, and entries made only of whitespace are dropped.
                if (filter.Trim() == string.Empty)
                    continue;

                filters.Add(filter.Trim().Replace(ESCAPED_COMMA_REPLACEMENT, COMMA));
            }

            return filters;
        }

        /// <summary>
        /// With no "rep:" entries any repository passes; otherwise one matching entry is enough.
        /// </summary>
        static bool MatchesRepositoryFilter(List<string> filters, string repName)
        {
            string[] repsFilters = GetRepositoryFilters(filters);

            if (repsFilters.Length == 0)
                return true;

            return repsFilters.Any(filter => MatchesRepositoryFilter(filter, repName));
        }

        /// <summary>
        /// Supports "*", a leading "*" (suffix match), a trailing "*" (prefix match) and both
        /// (substring match); for example, "rep:*core*" accepts any name containing "core". A name
        /// without a star must equal the repository name.
        /// </summary>
        static bool MatchesRepositoryFilter(string filter, string repName)
        {
            string repPart = GetRepNameFromFilter(filter);

            if (repPart.Equals(REPOSITORY_WILDCARD))
                return true;

            if (repPart.StartsWith(REPOSITORY_WILDCARD))
            {
                repPart = repPart.Substring(1);
                if (repPart.EndsWith(REPOSITORY_WILDCARD))
                {
                    repPart = repPart.Substring(0, repPart.Length - 1);
                    return repName.Contains(repPart);
                }

                return repName.EndsWith(repPart);
            }

            if (repPart.EndsWith(REPOSITORY_WILDCARD))
            {
                repPart = repPart.Substring(0, repPart.Length - 1);
                return repName.StartsWith(repPart);
            }

            return repPart.Equals(repName, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// An empty input list never matches. When some lines match, the list is replaced by just
        /// those lines in their original order and true is returned; otherwise the list is left
        /// unchanged.
        /// </summary>
        static bool RemoveMatchingInputs(List<string> filters, List<string> input)
        {
            if (input.Count == 0)
                return false;

            List<string> matching = new List<string>();

            foreach (string inputItem in input)
            {
                if (!MatchesAnyNonRepositoryFilter(filters, inputItem))
                    continue;

                matching.Add(inputItem);
            }

            bool filterMatches = matching.Count > 0;

            if (!filterMatches)
                return false;

            input.Clear();
            input.AddRange(matching);

            return true;
        }

        static bool IsRepositoryFilter(string filter)
        {
            return filter.StartsWith(REP_FILTER_PREFIX);
        }

        /// <summary>
        /// Returns true when every filter is a "rep:" entry, so such filters never restrict by
        /// content; otherwise the input must match at least one non-repository entry.
        /// </summary>
        static bool MatchesAnyNonRepositoryFilter(List<string> filters, string input)
        {
            if (!HasNonRepositoryFilter(filters))
                return true;

            foreach (string filter in filters)
            {
                if (IsRepositoryFilter(filter))
                    continue;

                if (FilterMatches(filter, input))
                    return true;
            }

            return false;
        }

        static bool HasNonRepositoryFilter(List<string> filters)
        {
            foreach (string filter in filters)
            {
                if (IsRepositoryFilter(filter))
                    continue;

                return true;
            }

            return false;
        }

        static bool FilterMatches(string filter, string input)
        {
            // Empty input never matches, so an empty filter field on the block falls through to
            // per-line matching.
            if (filter == null || filter == string.Empty ||
                input == null || input == string.Empty)
                return false;

            return RegExMatch.Match(input, filter);
        }

        static string[] GetRepositoryFilters(List<string> filters)
        {
            return filters.Where(IsRepositoryFilter).ToArray();
        }

        static string GetRepNameFromFilter(string filter)
        {
            return filter.Substring(REP_FILTER_PREFIX.Length);
        }
    }
}
