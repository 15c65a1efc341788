/*
 * Works on an xlink's expansion rule list. ContainsExpansionRule matches rules on source branch,
 * target branch and the user-defined flag. SetWorkingExpansionRule removes the rules that conflict
 * with a new rule and appends it.
 */
using System.Collections.Generic;

using Codice.CM.Common.Tree;

namespace Codice.Client.Common.Xlinks
{
    public static class WorkingExpansionRuleSetter
    {
        public static bool ContainsExpansionRule(
            IList<ExpansionRule> currentRules, ExpansionRule newRule)
        {
            if (currentRules == null)
                return false;

            foreach (ExpansionRule currentRule in currentRules)
            {
                if (currentRule.Branch != newRule.Branch)
                    continue;

                if (currentRule.TargetBranch != newRule.TargetBranch)
                    continue;

                if (currentRule.bIsUserDefined != newRule.bIsUserDefined)
                    continue;

                return true;
            }

            return false;
        }

        public static IList<ExpansionRule> SetWorkingExpansionRule(
            IList<ExpansionRule> rules, ExpansionRule workingRule)
        {
            // A null list is replaced by a new one; otherwise the given list is changed in place
            // and returned.
            if (rules == null)
                rules = new List<ExpansionRule>();

            // Walking backwards keeps RemoveAt from shifting indexes not yet visited. User-defined
            // rules for other branches stay, and every other rule is removed. For example, with
            // user-defined rules for branches A and B and working rule for A, only the B rule
            // survives before the new rule is added.
            for (int i = rules.Count - 1; i >= 0; i--)
            {
                ExpansionRule rule = rules[i];

                if (rule.bIsUserDefined && rule.Branch != workingRule.Branch)
                    continue;

                rules.RemoveAt(i);
            }

            rules.Add(workingRule);

            return rules;
        }
    }
}
