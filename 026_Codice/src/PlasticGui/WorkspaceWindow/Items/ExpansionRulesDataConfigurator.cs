/*
 * Keeps an editable list of expansion rule entries, each pairing a source branch with a
 * destination branch and a user-defined flag, and converts that list into GUID-based ExpansionRule
 * objects. SetRules stores the caller's list itself, so later AddRule and DeleteRule calls change
 * that same list. CleanRules swaps in a new empty list instead of clearing the old one.
 * GetSourceBranchRule and GetExpansionRules both walk the current list in order.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class ExpansionRulesDataConfigurator
    {
        public List<ExpansionRuleData> ExpansionRules { get { return mExpansionRules; } }

        /// <summary>
        /// The list is kept by reference and not copied, and it must not be null, because every
        /// other member reads it directly.
        /// </summary>
        public void SetRules(List<ExpansionRuleData> expansionRules)
        {
            mExpansionRules = expansionRules;
        }

        public void AddRule(ExpansionRuleData rule)
        {
            mExpansionRules.Add(rule);
        }

        public void DeleteRule(ExpansionRuleData rule)
        {
            mExpansionRules.Remove(rule);
        }

        /// <summary>
        /// An index outside 0..Count-1 is ignored instead of throwing. For example, with three
        /// rules, -1 and 3 do nothing.
        /// </summary>
        public void DeleteRule(int index)
        {
            if (IsInvalidIndex(index))
                return;

            mExpansionRules.RemoveAt(index);
        }

        /// <summary>
        /// Replacing the list, rather than clearing it, leaves any list passed earlier to SetRules
        /// with its items intact.
        /// </summary>
        public void CleanRules()
        {
            mExpansionRules = new List<ExpansionRuleData>();
        }

        public IList<ExpansionRule> GetExpansionRules()
        {
            List<ExpansionRule> result = new List<ExpansionRule>();

            // Order is preserved one to one. Unlike GetSourceBranchRule, this loop does not skip
            // entries, so every entry and both of its branches must be non-null here.
            foreach (ExpansionRuleData expansionRuleData in mExpansionRules)
                result.Add(GetExpansionRule(expansionRuleData));

            return result;
        }

        /// <summary>
        /// Returns the first non-null entry whose source branch GUID matches, or null if none does,
        /// so with duplicates only the earliest is ever found.
        /// </summary>
        public ExpansionRuleData GetSourceBranchRule(System.Guid srcBranchGuid)
        {
            foreach (ExpansionRuleData rule in mExpansionRules)
            {
                if (rule == null)
                    continue;

                if (rule.SourceBranch.GUID == srcBranchGuid)
                    return rule;
            }

            return null;
        }

        ExpansionRule GetExpansionRule(ExpansionRuleData expansionRule)
        {
            return new ExpansionRule
            {
                Branch = expansionRule.SourceBranch.GUID,
                TargetBranch = expansionRule.DestinationBranch.GUID,
                bIsUserDefined = expansionRule.IsUserDefined
            };
        }

        /// <summary>
        /// Valid indexes run from 0 to Count-1, so an empty list makes every index invalid.
        /// </summary>
        bool IsInvalidIndex(int index)
        {
            return index < 0 || index >= mExpansionRules.Count;
        }

        List<ExpansionRuleData> mExpansionRules = new List<ExpansionRuleData>();
    }
}
