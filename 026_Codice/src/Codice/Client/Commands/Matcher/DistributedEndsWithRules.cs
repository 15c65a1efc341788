/*
 * Tests whether a path ends with any rule in a set. DistributedStringRuleList first narrows the
 * candidates to rules sharing the path's trailing characters, and EndsWith then runs only on
 * those. Build hands this instance to the list as its key generator, so keys are the last keySize
 * characters.
 */
using System;
using System.Collections.Generic;

namespace Codice.Client.Commands.Matcher
{
    class DistributedEndsWithRules : IKeyGenerator
    {
        DistributedEndsWithRules()
        {
        }

        internal static DistributedEndsWithRules Build(
            List<string> endsWithRules,
            IEqualityComparer<string> pathComparer,
            StringComparison pathComparison)
        {
            DistributedEndsWithRules result = new DistributedEndsWithRules();
            result.mPathComparison = pathComparison;
            result.mDistributedList = DistributedStringRuleList.Build(
                endsWithRules, result, pathComparer);
            return result;
        }

        /// <summary>
        /// keySize never exceeds path.Length here, because DistributedList.GetKey returns a shorter
        /// path whole without calling this.
        /// </summary>
        public string CalculateKey(string path, int keySize)
        {
            return path.Substring(
                path.Length - keySize, keySize);
        }

        internal bool Match(string path)
        {
            IList<string> rules = mDistributedList.GetRulesForPath(path);

            // Null means no rule bucket shares this path's key, or no rules were given, so nothing
            // can match.
            if (rules == null)
                return false;

            foreach (string rule in rules)
            {
                if (path.EndsWith(rule, mPathComparison))
                    return true;
            }

            return false;
        }

        StringComparison mPathComparison;
        DistributedStringRuleList mDistributedList;
    }
}
