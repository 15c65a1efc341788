/*
 * Builds display entries for GUID-only expansion rules by looking up each rule's source branch in
 * the source repository and its target branch in the target repository. When a branch cannot be
 * loaded, a placeholder BranchInfo stands in, named with the GUID's text and carrying the same
 * GUID. The result keeps the input's order and count.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.CM.Common.Tree;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class ExpansionRulesDataLoader
    {
        public static List<ExpansionRuleData>GetExpansionRules(
            RepositorySpec sourceRepSpec,
            RepositoryInfo targetRepInfo,
            IList<ExpansionRule> expansionRules)
        {
            List<ExpansionRuleData> result = new List<ExpansionRuleData>();

            // The source repository is resolved once, outside the loop, and its info is reused for
            // every rule.
            RepositoryInfo sourceRepInfo = RepositorySpecResolverProvider.Get().
                GetRepInfo(sourceRepSpec);

            foreach (ExpansionRule expansionRule in expansionRules)
            {
                ExpansionRuleData ruleData = new ExpansionRuleData();
                ruleData.SourceBranch = LoadBranchByGuid(
                    sourceRepInfo, expansionRule.Branch);

                // The placeholder keeps the GUID, so converting the entry back or matching it by
                // source GUID still works when the branch is not found.
                if (ruleData.SourceBranch == null)
                {
                    ruleData.SourceBranch = new BranchInfo(
                        expansionRule.Branch.ToString());
                    ruleData.SourceBranch.GUID = expansionRule.Branch;
                }

                ruleData.DestinationBranch = LoadBranchByGuid(
                    targetRepInfo, expansionRule.TargetBranch);

                if (ruleData.DestinationBranch == null)
                {
                    ruleData.DestinationBranch = new BranchInfo(
                        expansionRule.TargetBranch.ToString());
                    ruleData.DestinationBranch.GUID = expansionRule.TargetBranch;
                }

                // The user-defined flag is copied unchanged. Only the branches go through lookup.
                ruleData.IsUserDefined = expansionRule.bIsUserDefined;
                result.Add(ruleData);
            }

            return result;
        }

        /// <summary>
        /// A null repInfo returns null without calling the server. Any null result sends the caller
        /// to the placeholder branch.
        /// </summary>
        static BranchInfo LoadBranchByGuid(RepositoryInfo repInfo, System.Guid guid)
        {
            if (repInfo == null)
                return null;

            return CmConnection.Get().GetBranchHandler(repInfo.Server).
                GetBranchInfo(repInfo.Id, guid);
        }
    }
}
