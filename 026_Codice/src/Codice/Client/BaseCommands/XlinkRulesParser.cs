/*
 * Each rule string is split at its separator, and each side is resolved to a branch GUID: the left
 * side in the parent repository, the right side in the target repository. A malformed rule or an
 * unknown branch throws, so the caller never gets a partly built list. A null list gives an empty
 * one.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Reads xlink expansion rules written "branch-targetbranch" (for example
    /// "/main/task-/main/fix"): a branch of the parent repository and the branch of the xlinked
    /// repository it expands to.
    /// </summary>
    internal class XlinkRulesParser
    {
        internal IList<ExpansionRule> GetExpansionRules(
            IList<string> rules,
            RepositorySpec parentRepSpec,
            RepositorySpec targetRepSpec,
            bool bIsUserDefined)
        {
            List<ExpansionRule> result = new List<ExpansionRule>();

            if (rules == null)
                return result;

            foreach (string rule in rules)
            {
                // Example: "/main/task-/main/fix" has "-/" at index 10, giving "/main/task" and
                // "/main/fix".
                int separator = GetSeparatorIndex(rule);

                // XLINK_WRONG_EXPANSION_RULE carries the whole rule text.
                if (separator < 0)
                    throw new CmClientException("XLINK_WRONG_EXPANSION_RULE", rule);

                ExpansionRule expansionRule = new ExpansionRule();
                expansionRule.Branch = ResolveBranchGuid(
                    parentRepSpec, rule.Substring(0, separator));
                expansionRule.TargetBranch = ResolveBranchGuid(
                    targetRepSpec, rule.Substring(separator + 1));
                expansionRule.bIsUserDefined = bIsUserDefined;

                result.Add(expansionRule);
            }

            return result;
        }

        /// <summary>
        /// "-/" is looked for first. Only when absent is "-br:" used: "br:/main-br:/main/x" splits
        /// at index 8 into "br:/main" and "br:/main/x".
        /// </summary>
        static int GetSeparatorIndex(string rule)
        {
            int result = rule.IndexOf("-/");

            if (result >= 0)
                return result;

            return rule.IndexOf("-br:");
        }

        static System.Guid ResolveBranchGuid(RepositorySpec repSpec, string branchName)
        {
            // The repository is resolved again for every side of every rule, so each rule costs
            // two lookups.
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            BranchSpec spec = new SpecGenerator(repInfo).GenBranchSpec(false, branchName);
            // A null spec is treated like an unresolved one and ends in BR_NOT_FOUND.
            BranchInfo branch = spec == null ? null :
                new SpecResolver(repInfo).GetObjectInfoFromSpec(spec) as BranchInfo;

            if (branch == null)
                throw new CmException("BR_NOT_FOUND", branchName);

            return branch.GUID;
        }
    }
}
