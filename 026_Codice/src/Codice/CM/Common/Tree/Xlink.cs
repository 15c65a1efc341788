/*
 * Defines Xlink, which holds what an xlink points at: target GUID, changeset GUID, repository
 * spec, root, name, flags and expansion rules. Copy and CloneXlink make deep copies of it.
 * ExpansionRule holds a branch and target-branch pair with a user-defined flag and can clone
 * itself. XlinkChangedChecker compares two xlinks field by field, either including the expansion
 * rules or, for IsTargetChanged, ignoring them. Rules are compared as an unordered collection, and
 * servers are compared through ServerLocator.
 */
using System;
using System.Collections.Generic;

namespace Codice.CM.Common.Tree
{

    [Serializable]
    public class Xlink
    {
        static public readonly Guid
            PENDING_CHANGES_CSET = new Guid ("E52F3789-370A-40AB-8E8B-82759D093EC3");

        /// <summary>
        /// Every xlink target root has a GUID ID regardless of its name or location.
        /// </summary>
        public Guid GUID;
        public string Name;
        public string Root;

        public Guid ChangesetGuid;

        /// <summary>
        /// Repository and Server to where the xlink is pointing
        /// </summary>
        public RepositorySpec RepSpec;

        public bool Writable;

        public bool RelativeRepository;
        public bool RelativeServer;

        public IList<ExpansionRule> ExpansionRules;

        public void SetNewChangeset(Guid newCsetGuid)
        {
            ChangesetGuid = newCsetGuid;
        }

        public Xlink CloneXlink()
        {
            Xlink newXlink = new Xlink();

            Copy(newXlink);

            return newXlink;
        }

        /// <summary>
        /// Copying onto itself returns at once, so the rule list is never rebuilt from itself.
        /// </summary>
        public void Copy(Xlink dstXlink)
        {
            if (this == dstXlink)
                return;

            dstXlink.Writable = Writable;
            dstXlink.GUID = this.GUID;
            dstXlink.ChangesetGuid = this.ChangesetGuid;
            dstXlink.Name = this.Name;
            // RepSpec must be non-null. The copy gets a new RepositorySpec with only Name and
            // Server taken from it, so the two xlinks never share a spec object.
            RepositorySpec repSpec = this.RepSpec;
            dstXlink.RepSpec = new RepositorySpec();
            dstXlink.RepSpec.Name = repSpec.Name;
            dstXlink.RepSpec.Server = repSpec.Server;
            dstXlink.Root = this.Root;
            dstXlink.RelativeRepository = this.RelativeRepository;
            dstXlink.RelativeServer = this.RelativeServer;

            // When the source has null rules, the destination keeps whatever rule list it already
            // had. Otherwise each rule is cloned into a new list.
            if (ExpansionRules == null)
                return;
            dstXlink.ExpansionRules = new List<ExpansionRule>(ExpansionRules.Count);
            foreach (ExpansionRule rule in ExpansionRules)
                dstXlink.ExpansionRules.Add(rule.Clone());
        }
    }

    [Serializable]
    public class ExpansionRule
    {
        public Guid Branch;
        public Guid TargetBranch;
        public bool bIsUserDefined;

        public ExpansionRule Clone()
        {
            ExpansionRule newExpansionRule = new ExpansionRule();
            newExpansionRule.Branch = Branch;
            newExpansionRule.TargetBranch = TargetBranch;
            newExpansionRule.bIsUserDefined = bIsUserDefined;
            return newExpansionRule;
        }
    }

    public static class XlinkChangedChecker
    {
        public static bool IsTargetChanged(Xlink oldXlink, Xlink newXlink)
        {
            // Runs the same checks as IsChanged except for the expansion rules.
            return IsChanged(oldXlink, newXlink, false);
        }

        public static bool IsChanged(Xlink oldXlink, Xlink newXlink)
        {
            return IsChanged(oldXlink, newXlink, true);
        }

        static bool IsChanged(Xlink oldXlink, Xlink newXlink, bool bCheckRules)
        {
            // The same reference, including both null, counts as unchanged; exactly one null
            // counts as changed.
            if (oldXlink == newXlink)
                return false;

            if (oldXlink == null || newXlink == null)
                return true;

            if (oldXlink.GUID != newXlink.GUID)
                return true;

            if (oldXlink.ChangesetGuid != newXlink.ChangesetGuid)
                return true;

            if (oldXlink.Writable != newXlink.Writable)
                return true;

            if (oldXlink.RelativeServer != newXlink.RelativeServer)
                return true;

            if (oldXlink.RelativeRepository != newXlink.RelativeRepository)
                return true;

            if (bCheckRules && AreExpansionRulesChanged(
                oldXlink.ExpansionRules, newXlink.ExpansionRules))
                return true;

            // Where either lacks a RepSpec, only whether each has one is compared.
            if (oldXlink.RepSpec == null || newXlink.RepSpec == null)
                return (oldXlink.RepSpec == null) != (newXlink.RepSpec == null);

            // RelativeRepository already matched on both sides above, so checking the old flag
            // alone is enough. With a relative repository, the names are not compared.
            if (!oldXlink.RelativeRepository)
            {
                if (oldXlink.RepSpec.Name != newXlink.RepSpec.Name)
                    return true;
            }

            // In the same way, a relative server skips the server comparison. ServerLocator
            // decides that comparison rather than plain string equality.
            return !oldXlink.RelativeServer && !ServerLocator.Get().AreSameServer(
                oldXlink.RepSpec.Server, newXlink.RepSpec.Server);
        }

        static bool AreExpansionRulesChanged(
            IList<ExpansionRule> oldExpansionRules, IList<ExpansionRule> newExpansionRules)
        {
            // A null list counts as empty, so null and an empty list compare as unchanged.
            int numOldRules = oldExpansionRules == null ? 0 : oldExpansionRules.Count;
            int numNewRules = newExpansionRules == null ? 0 : newExpansionRules.Count;

            if (numOldRules != numNewRules)
                return true;

            if (numOldRules == 0)
                return false;

            // A single rule needs no sorting.
            if (numOldRules == 1)
                return !AreSameRules(oldExpansionRules, newExpansionRules);

            // Sorting copies leaves the callers' lists untouched and makes the comparison ignore
            // order. For example, old [A to B, C to D] and new [C to D, A to B] sort identically,
            // so the rules count as unchanged. Duplicates must appear the same number of times on
            // both sides.
            ExpansionRuleComparer expansionRuleComparer = new ExpansionRuleComparer();

            List<ExpansionRule> sortedOldRules = new List<ExpansionRule>(oldExpansionRules);
            sortedOldRules.Sort(expansionRuleComparer);

            List<ExpansionRule> sortedNewRules = new List<ExpansionRule>(newExpansionRules);
            sortedNewRules.Sort(expansionRuleComparer);

            return !AreSameRules(sortedOldRules, sortedNewRules);
        }

        static bool AreSameRules(
            IList<ExpansionRule> oldExpansionRules, IList<ExpansionRule> newExpansionRules)
        {
            // The caller has already matched the counts, so indexing the new list with the old
            // list's indices stays in range.
            for (int i = 0; i < oldExpansionRules.Count; i++)
            {
                ExpansionRule oldRule = oldExpansionRules[i];
                ExpansionRule newRule = newExpansionRules[i];

                if (oldRule.Branch != newRule.Branch)
                    return false;

                if (oldRule.TargetBranch != newRule.TargetBranch)
                    return false;

                if (oldRule.bIsUserDefined != newRule.bIsUserDefined)
                    return false;
            }

            return true;
        }

        class ExpansionRuleComparer : IComparer<ExpansionRule>
        {
            /// <summary>
            /// Orders by Branch, then TargetBranch, then bIsUserDefined, with false before true.
            /// </summary>
            int IComparer<ExpansionRule>.Compare(
                ExpansionRule x,
                ExpansionRule y)
            {
                if (x == y)
                    return 0;

                int result = x.Branch.CompareTo(y.Branch);

                if (result != 0)
                    return result;

                result = x.TargetBranch.CompareTo(y.TargetBranch);

                if (result != 0)
                    return result;

                return x.bIsUserDefined.CompareTo(y.bIsUserDefined);
            }
        }
    }
}
