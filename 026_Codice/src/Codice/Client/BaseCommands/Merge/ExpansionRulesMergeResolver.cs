/*
 * Merges an xlink's expansion rules three ways. A base, a source and a destination rule set are
 * each held as a map from branch GUID to rule, and the merged list is returned. Both public entry
 * points build a MergeInfo and return an empty list when all three maps are empty. Otherwise they
 * add a working-branch rule and then the user-defined rules. AddRule removes each added branch
 * from all three maps, which stops a branch from being resolved twice: the working rule goes
 * first, then destination rules are merged against source, then the remaining source rules against
 * destination. MergeRule decides each branch, and unresolved pairs are logged as warnings.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge
{
    public static class ExpansionRulesMergeResolver
    {
        /// <summary>
        /// The destination set comes from the conflict's destination xlink, or from the base xlink
        /// when the conflict has no destination, so in that case source changes are merged against
        /// an unchanged destination. A null working branch becomes Guid.Empty, which makes
        /// AddWorkingRule skip the working rule and leaves only user-defined rules.
        /// </summary>
        public static IList<ExpansionRule> MergeExpansionRulesFromWritableXlinkConflict(
            RepositorySpec parentRepSpec, RepositorySpec xlinkRepSpec, string xlinkPath,
            WritableXlinkConflict wConflict, BranchInfo workingBrInfo)
        {
            MergeInfo info = GetMergeInfo(wConflict);
            LogInfo logInfo = GetLogInfo(parentRepSpec, xlinkRepSpec, xlinkPath);

            return MergeRules(info, workingBrInfo == null ? Guid.Empty : workingBrInfo.GUID, logInfo);
        }

        /// <summary>
        /// Takes the three xlinks directly: edition is the source side and head is the destination
        /// side.
        /// </summary>
        public static IList<ExpansionRule> MergeExpansionRulesFromGameUiCheckin(
            RepositorySpec parentRepSpec, RepositorySpec xlinkRepSpec, string xlinkPath,
            Xlink baseXlink, Xlink editionXlink, Xlink headXlink)
        {
            MergeInfo info = new MergeInfo();
            info.BaseInfo = GetContributorInfo(baseXlink);
            info.SrcInfo = GetContributorInfo(editionXlink);
            info.DstInfo = GetContributorInfo(headXlink);
            LogInfo logInfo = GetLogInfo(parentRepSpec, xlinkRepSpec, xlinkPath);

            IList<ExpansionRule> result = new List<ExpansionRule>();
            if (IsEmpty(info))
                return result;

            // Unlike the conflict path, the working rule is not merged three ways: the first
            // translated rule of the head xlink is taken as-is. Adding it first removes its branch
            // from the maps, so the user-defined passes skip that branch.
            AddRule(GetWorkingBranchRule(headXlink.ExpansionRules), false, result, info);
            MergeUserDefinedRules(info, result, logInfo);

            return result;
        }

        /// <summary>
        /// Returns the first rule in list order whose bIsUserDefined flag is false, or null when
        /// the list is null or holds only user-defined rules.
        /// </summary>
        static ExpansionRule GetWorkingBranchRule(IList<ExpansionRule> expansionRules)
        {
            if (expansionRules == null)
                return null;

            foreach(ExpansionRule eRule in expansionRules)
            {
                if (eRule.bIsUserDefined)
                    continue;

                return eRule;
            }

            return null;
        }

        /// <summary>
        /// Rules count as equal when they are the same reference, both null, or share Branch and
        /// TargetBranch. bIsUserDefined is not compared, so a translated rule and a user-defined
        /// rule with the same branches are the same here.
        /// </summary>
        static bool IsSameRule(ExpansionRule rule1, ExpansionRule rule2)
        {
            if (rule1 == rule2)
                return true;

            if (rule1 == null || rule2 == null)
                return false;

            if (rule1.TargetBranch != rule2.TargetBranch)
                return false;

            return rule1.Branch == rule2.Branch;
        }

        static IList<ExpansionRule> MergeRules(
            MergeInfo info, Guid workingBranch, LogInfo logInfo)
        {
            IList<ExpansionRule> result = new List<ExpansionRule>();
            if (IsEmpty(info))
                return result;

            // The working rule must be added before the user-defined passes because AddRule drops
            // its branch from every map, which keeps it from being emitted a second time as a
            // user-defined rule.
            AddWorkingRule(info, result, workingBranch, logInfo);
            MergeUserDefinedRules(info, result, logInfo);

            return result;
        }

        /// <summary>
        /// True only when no contributor has any rule at all; an empty merge then returns an empty
        /// list without logging.
        /// </summary>
        static bool IsEmpty(MergeInfo info)
        {
            if (info.BaseInfo.RulesByBrGuid.Count > 0)
                return false;

            if (info.SrcInfo.RulesByBrGuid.Count > 0)
                return false;

            if (info.DstInfo.RulesByBrGuid.Count > 0)
                return false;

            return true;
        }

        static void MergeUserDefinedRules(
            MergeInfo info, 
            IList<ExpansionRule> resultRules, 
            LogInfo logInfo)
        {
            // The first pass walks destination rules against source. The second pass walks the
            // source rules still present, so branches that produced a rule in the first pass are
            // not revisited. A branch found only in source is never seen by the first pass; the
            // second pass merges it with no destination rule.
            MergeContributorRules(
                info, resultRules, 
                info.DstInfo.RulesByBrGuid, 
                info.SrcInfo.RulesByBrGuid, 
                logInfo);

            MergeContributorRules(
                info, resultRules,
                info.SrcInfo.RulesByBrGuid, 
                info.DstInfo.RulesByBrGuid, 
                logInfo);
        }

        static void MergeContributorRules(
            MergeInfo info, 
            IList<ExpansionRule> resultRules,
            Dictionary<Guid, ExpansionRule> contributor1Rules,
            Dictionary<Guid, ExpansionRule> contributor2Rules,
            LogInfo logInfo)
        {
            // The values are copied because AddRule removes entries from these same dictionaries
            // while the loop runs, and enumerating a dictionary while it changes would throw.
            IList<ExpansionRule> contributor1ValuesCopy = new List<ExpansionRule>(
                contributor1Rules.Values);

            foreach (ExpansionRule cont1Rule in contributor1ValuesCopy)
            {
                // Translated rules are left to the working-rule step and are not merged here.
                if (!cont1Rule.bIsUserDefined)
                    continue;

                ExpansionRule cont2Rule;
                if (!contributor2Rules.TryGetValue(
                        cont1Rule.Branch, out cont2Rule))
                    cont2Rule = null;

                ExpansionRule dstRule;
                // The third argument passed to MergeRule is the base rule for the same branch, or
                // null when the base had none.
                if (!info.BaseInfo.RulesByBrGuid.TryGetValue(
                        cont1Rule.Branch, out dstRule))
                    dstRule = null;

                ExpansionRule finalRule = MergeRule(
                    cont1Rule, cont2Rule, dstRule, logInfo);

                // Here a null result means contributor 2 removed a rule that contributor 1 left
                // unchanged from base. Nothing is added, and the branch stays in the maps.
                AddRule(finalRule, true, resultRules, info);
            }
        }

        /// <summary>
        /// Three-way decision for one branch. Without a base, a rule present on only one side is
        /// taken as an addition. With a base, a side unchanged from base yields to the other side,
        /// a deletion against an unchanged rule yields null, and a deletion against a changed rule
        /// keeps the change. For example, with base A to X, contributor 1 absent and contributor 2
        /// A to Y, the result is contributor 2; if contributor 2 were A to X, the result would be
        /// null.
        /// </summary>
        static ExpansionRule MergeRule(
            ExpansionRule contributor1Rule,
            ExpansionRule contributor2Rule,
            ExpansionRule baseRule,
            LogInfo logInfo)
        {
            if (contributor1Rule == null && contributor2Rule == null)
                return null;

            if (baseRule == null)
            {
                if (contributor1Rule == null)
                    return contributor2Rule;

                if (contributor2Rule == null)
                    return contributor1Rule;

                if (IsSameRule(contributor2Rule, contributor1Rule))
                    return contributor1Rule;

                // Both sides added this branch, with different targets.
                return GetRuleForConflict(contributor1Rule, contributor2Rule, logInfo);
            }

            if (contributor1Rule == null)
            {
                if (IsSameRule(contributor2Rule, baseRule))
                    return null;

                return contributor2Rule;
            }

            if (contributor2Rule == null)
            {
                if (IsSameRule(contributor1Rule, baseRule))
                    return null;

                return contributor1Rule;
            }

            if (IsSameRule(contributor2Rule, contributor1Rule))
                return contributor1Rule;

            if (IsSameRule(contributor1Rule, baseRule))
                return contributor2Rule;

            if (IsSameRule(contributor2Rule, baseRule))
                return contributor1Rule;

            // Both sides changed this branch from base, in different ways.
            return GetRuleForConflict(contributor1Rule, contributor2Rule, logInfo);
        }

        static ExpansionRule GetRuleForConflict(
            ExpansionRule rule1, ExpansionRule rule2, LogInfo logInfo)
        {
            // A translated rule has priority over a user defined one when comparing
            // the expansion rules of the contributors.
            if (rule1.bIsUserDefined != rule2.bIsUserDefined)
                return !rule1.bIsUserDefined ? rule1 : rule2;

            // When both rules are translated or both are user-defined, contributor 1 wins and the
            // choice is logged.
            LogConflict(rule1, rule2, logInfo);
            return rule1;
        }

        static void LogConflict(
            ExpansionRule cont1Rule, ExpansionRule cont2Rule, LogInfo logInfo)
        {
            // Placeholder 2 is contributor 1's target, which is the one kept; placeholder 3 is the
            // target that is dropped.
            mLog.WarnFormat(
                "On '{0}', the branch 'br:{1}@{4}' " +
                "has 2 expansion rules: 'br:{2}@{5}' and " +
                "'br:{3}@{5}'. The current expansion branch ('br:{2}@{5}') is preserved as valid expansion rule.",
                logInfo.XlinkPath,
                cont1Rule.Branch,
                cont1Rule.TargetBranch,
                cont2Rule.TargetBranch,
                logInfo.ParentRepSpec,
                logInfo.XlinkRepSpec);
        }

        /// <summary>
        /// Appends a rule with the requested bIsUserDefined flag, cloning it first when the flag
        /// must change so the rule object taken from an input xlink is not modified. Removing the
        /// branch from base, source and destination marks it as resolved for later passes. A null
        /// rule is ignored.
        /// </summary>
        static void AddRule(
            ExpansionRule rule, 
            bool bIsUserDefined,
            IList<ExpansionRule> rules, 
            MergeInfo info)
        {
            if (rule == null)
                return;

            // The rule will be automatically cloned when needed.
            if (rule.bIsUserDefined != bIsUserDefined)
            {
                rule = rule.Clone();
                rule.bIsUserDefined = bIsUserDefined;
            }

            info.BaseInfo.RulesByBrGuid.Remove(rule.Branch);
            info.SrcInfo.RulesByBrGuid.Remove(rule.Branch);
            info.DstInfo.RulesByBrGuid.Remove(rule.Branch);

            rules.Add(rule);
        }

        static void AddWorkingRule(
            MergeInfo info,
            IList<ExpansionRule> rules, 
            Guid workingBranch,
            LogInfo logInfo)
        {
            // Guid.Empty means no working branch was given, so no working rule is produced.
            if (workingBranch == Guid.Empty)
                return;

            ExpansionRule contributor1Rule;
            // Here destination plays contributor 1 and source plays contributor 2, so destination
            // wins conflicts between rules of the same kind.
            if (!info.DstInfo.RulesByBrGuid.TryGetValue(
                    workingBranch, out contributor1Rule))
                contributor1Rule = null;
            ExpansionRule contributor2Rule;
            if (!info.SrcInfo.RulesByBrGuid.TryGetValue(
                    workingBranch, out contributor2Rule))
                contributor2Rule = null;
            ExpansionRule dstRule;
            if (!info.BaseInfo.RulesByBrGuid.TryGetValue(
                    workingBranch, out dstRule))
                dstRule = null;

            ExpansionRule finalRule = MergeRule(
                contributor1Rule, contributor2Rule, dstRule, logInfo);

            // If the merge deleted the working branch's rule but the base had a translated one,
            // the base rule is put back, so a translated working rule is not lost to a deletion
            // alone.
            if (finalRule == null && dstRule != null && !dstRule.bIsUserDefined)
            {
                finalRule = dstRule;
            }

            AddRule(finalRule, false, rules, info);
        }

        static MergeInfo GetMergeInfo(WritableXlinkConflict wConflict)
        {
            return new MergeInfo()
            {
                BaseInfo = GetContributorInfo(wConflict.Src.BaseXlink),
                SrcInfo = GetContributorInfo(wConflict.Src.Xlink),
                DstInfo = GetContributorInfo(
                    wConflict.Dst == null ?
                    wConflict.Src.BaseXlink : wConflict.Dst.Xlink)
            };
        }

        static LogInfo GetLogInfo(
            RepositorySpec parentRepSpec, 
            RepositorySpec xlinkRepSpec,
            string xlinkPath)
        {
            return new LogInfo()
            {
                ParentRepSpec = parentRepSpec,
                XlinkRepSpec = xlinkRepSpec,
                XlinkPath = xlinkPath
            };
        }

        /// <summary>
        /// Maps each rule by its branch; when two rules share a branch, the later one overwrites
        /// the earlier. A null xlink or null rule list gives an empty map, never null.
        /// </summary>
        static ContributorInfo GetContributorInfo(Xlink xlink)
        {
            ContributorInfo info = new ContributorInfo();

            if (xlink == null || xlink.ExpansionRules == null || xlink.ExpansionRules.Count == 0)
                return info;

            foreach (ExpansionRule eRule in xlink.ExpansionRules)
                info.RulesByBrGuid[eRule.Branch] = eRule;

            return info;
        }

        /// <summary>
        /// Warnings from LogConflict go to the logger named Merge.
        /// </summary>
        static readonly Codice.LogWrapper.ILog mLog = Codice.LogWrapper.LogManager.
            GetLogger("Merge");

        /// <summary>
        /// The three maps are shared by every step of one merge and are consumed as rules are
        /// added.
        /// </summary>
        private class MergeInfo
        {
            internal ContributorInfo BaseInfo;
            internal ContributorInfo SrcInfo;
            internal ContributorInfo DstInfo;
        }

        /// <summary>
        /// Used only to fill in the conflict warning.
        /// </summary>
        private class LogInfo
        {
            internal RepositorySpec ParentRepSpec;
            internal RepositorySpec XlinkRepSpec;
            internal string XlinkPath;
        }

        private class ContributorInfo
        {
            internal Dictionary<Guid, ExpansionRule> RulesByBrGuid = new Dictionary<Guid, ExpansionRule>();
        }
    }
}
