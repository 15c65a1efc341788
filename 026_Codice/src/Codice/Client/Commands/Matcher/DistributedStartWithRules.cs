/*
 * Finds the rule in a set of prefix rules that a path starts with. DistributedStringRuleList
 * narrows the candidates to rules sharing the path's leading characters before StartsWith runs on
 * them. Build hands this instance to the list as its key generator, so keys are the first keySize
 * characters.
 */
using System;
using System.Collections.Generic;

namespace Codice.Client.Commands.Matcher
{
    class DistributedStartWithRules : IKeyGenerator
    {
        DistributedStartWithRules()
        {
        }

        internal static DistributedStartWithRules Build(
            List<string> endsWithRules,
            IEqualityComparer<string> pathComparer,
            StringComparison pathComparison)
        {
            DistributedStartWithRules result = new DistributedStartWithRules();
            result.mPathComparison = pathComparison;
            result.mDistributedList = DistributedStringRuleList.Build(
                endsWithRules, result, pathComparer);
            return result;
        }

        public string CalculateKey(string path, int keySize)
        {
            return path.Substring(0, keySize);
        }

        /// <summary>
        /// Returns the first prefix found in the path's bucket. The rules were sorted longest first
        /// before bucketing, and every prefix rule of a path shares its bucket, so this is the
        /// longest matching rule: for "/src/bin/x" with rules "/src/bin" and "/src", it returns
        /// "/src/bin".
        /// </summary>
        internal string GetLongestRuleForPath(string path)
        {
            IList<string> rules = mDistributedList.GetRulesForPath(path);

            if (rules == null)
                return null;

            foreach (string rule in rules)
            {
                if (path.StartsWith(rule, mPathComparison))
                    return rule;
            }

            return null;
        }

        StringComparison mPathComparison;
        DistributedStringRuleList mDistributedList;
    }
}
