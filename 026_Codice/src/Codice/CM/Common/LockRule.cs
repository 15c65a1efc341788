/*
 * Serializable pair of a lock rules string and the branch names excluded from it, set once; the
 * list itself stays mutable.
 */
using System;
using System.Collections.Generic;

namespace Codice.CM.Common
{
    [Serializable]
    public class LockRule
    {
        public readonly string Rules;
        public readonly List<string> ExcludedBranches;

        public LockRule(string rules, List<string> excludedBranches)
        {
            Rules = rules;
            ExcludedBranches = excludedBranches;
        }
    }
}
