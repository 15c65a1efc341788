/*
 * Picks or creates the branch that a writable xlink should point to when a check-in runs on a
 * branch of the parent repository. It first looks for an expansion rule keyed by the parent branch
 * GUID and, if one exists, loads that rule's target branch. Otherwise it works from the changeset
 * the xlink points to. It reuses that changeset's branch when the short names match, or an
 * existing child branch already based on that changeset. Failing both, it creates a new child
 * branch named after the root branch. Any new or promoted rule is passed to an optional
 * IExpansionRulesUpdater, so callers decide where rules are stored.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;

using CmnXlink = Codice.CM.Common.Tree.Xlink;
using CmnExpansionRule = Codice.CM.Common.Tree.ExpansionRule;

namespace Codice.Client.Common.Xlinks
{
    public static class XlinkBranchExpander
    {
        /// <summary>
        /// Returns null for a missing or read-only xlink, or when no branch could be found and
        /// expansion is not allowed. With an existing rule, the result comes from GetBranchInfo.
        /// Without one, it comes from ExpandBranchInfo, using the short name and comment of
        /// rootBrInfo.
        /// </summary>
        public static BranchInfo GetXlinkExpansionBranchInfo(
            RepositoryInfo xlinkRepInfo,
            string xlinkCmPath,
            CmnXlink xlink,
            long changesetId,
            BranchInfo rootBrInfo,
            BranchInfo parentRepBrInfo,
            bool bAllowBranchExpansion,
            IExpansionRulesUpdater rulesUpdater,
            IBranchHandler brHandler,
            IItemHandler itemHandler)
        {
            if (xlink == null || !xlink.Writable)
                return null;

            CmnExpansionRule expansionRule = GetExpansionRule(xlink, parentRepBrInfo);

            if (expansionRule != null)
            {
                // A user-defined rule is only promoted when expansion is allowed: the flag is
                // cleared on the object Clone returns, and that object is sent to the updater.
                if (expansionRule.bIsUserDefined && bAllowBranchExpansion)
                {
                    expansionRule = expansionRule.Clone();
                    expansionRule.bIsUserDefined = false;
                    UpdateExpansionRule(expansionRule, xlinkCmPath, rulesUpdater);
                }

                return GetBranchInfo(
                    xlinkRepInfo, expansionRule.TargetBranch, bAllowBranchExpansion, brHandler);
            }

            BranchInfo brInfo = ExpandBranchInfo(
                xlinkRepInfo.Id, xlink, changesetId, GetBranchName(rootBrInfo.Name),
                rootBrInfo.Comment, bAllowBranchExpansion, brHandler, itemHandler);

            if (brInfo == null)
                return null;

            // Records the outcome as a rule from the parent branch GUID to the chosen branch GUID.
            // Later calls for the same parent branch then take the rule path above.
            if (bAllowBranchExpansion)
            {
                expansionRule = new CmnExpansionRule();
                expansionRule.Branch = parentRepBrInfo.GUID;
                expansionRule.TargetBranch = brInfo.GUID;

                UpdateExpansionRule(expansionRule, xlinkCmPath, rulesUpdater);
            }
            return brInfo;
        }

        /// <summary>
        /// Returns the first rule whose source branch GUID equals the parent branch GUID, or null
        /// when there are no rules or none match.
        /// </summary>
        static CmnExpansionRule GetExpansionRule(CmnXlink xlink, BranchInfo parentRepBranchInfo)
        {
            if (xlink.ExpansionRules == null)
                return null;

            foreach (CmnExpansionRule rule in xlink.ExpansionRules)
            {
                if (rule.Branch == parentRepBranchInfo.GUID)
                    return rule;
            }
            return null;
        }

        /// <summary>
        /// Example: the xlink changeset lies on "/main" and the short name is "task1", so the
        /// target name is "/main/task1". That branch is reused if its parent changeset is
        /// changesetId. If it exists but is based elsewhere, a suffixed name like "task1-0" is
        /// chosen. With expansion disallowed the method returns null instead of creating anything.
        /// </summary>
        static BranchInfo ExpandBranchInfo(
            RepId xlinkRepId,
            CmnXlink xlink,
            long changesetId,
            string brShortName,
            string brComment,
            bool bAllowBranchExpansion,
            IBranchHandler brHandler,
            IItemHandler itemHandler)
        {
            ChangesetInfo chInfo = itemHandler.GetChangesetInfo(xlinkRepId, changesetId);
            BranchInfo loadedTargetBranch = brHandler.GetBranchInfo(xlinkRepId, chInfo.BranchId);

            // The branch of the xlink changeset must exist; the message names the changeset and
            // the xlink's repository spec.
            CmAssert.AssertIsNotNull(loadedTargetBranch,
                string.Format("Failed to locate branch for changeset {0} on repository {1}",
                    changesetId, xlink.RepSpec));

            if (IsValidBranchForXlink(xlink, loadedTargetBranch, brShortName))
                return loadedTargetBranch;

            string targetBranchName = GetTargetBranchName(loadedTargetBranch, brShortName);

            BranchInfo brInfo = brHandler.GetBranchInfoByName(xlinkRepId, targetBranchName);

            if (brInfo != null && IsAlreadyExpandedBranch(xlinkRepId, brInfo, changesetId, itemHandler))
                return brInfo;

            if (!bAllowBranchExpansion)
                return null;

            // Only a name clash with a branch based on another changeset needs a new suffixed
            // name; otherwise brShortName is free under the loaded branch.
            if (brInfo != null)
                brShortName = GetValidName(
                    xlinkRepId, loadedTargetBranch, brShortName, brHandler);

            // The new branch is a child of the changeset's branch, starts at changesetId and
            // carries the root branch's comment.
            BranchInfo branchToCreate = new BranchInfo();
            branchToCreate.ParentBranch = loadedTargetBranch.Id;
            branchToCreate.Name = brShortName;
            branchToCreate.Changeset = changesetId;
            branchToCreate.Comment = brComment;
            branchToCreate.RepId = xlinkRepId;
            return brHandler.CreateBranch(branchToCreate);
        }

        /// <summary>
        /// Any expansion rule on the xlink disables the shortcut, forcing a lookup or creation
        /// under the loaded branch. Otherwise, a root branch "/main/task1" and a loaded branch
        /// "/main/task1" share the short name "task1", so the loaded branch is used directly.
        /// </summary>
        static bool IsValidBranchForXlink(
            CmnXlink xlink,
            BranchInfo targetLoadedBranch,
            string brShortName)
        {
            if (xlink.ExpansionRules != null && xlink.ExpansionRules.Count > 0)
                return false;

            return GetBranchName(targetLoadedBranch.Name) == brShortName;
        }

        /// <summary>
        /// True only when the branch's parent changeset is the changeset the xlink points to; a
        /// branch with no parent changeset never counts.
        /// </summary>
        static bool IsAlreadyExpandedBranch(
            RepId repId, BranchInfo brInfo, long loadedCset, IItemHandler itemHandler)
        {
            ChangesetInfo parentCS = itemHandler.GetParentChangesetForBranch(repId, brInfo.Id);

            if (parentCS == null)
                return false;

            return loadedCset == parentCS.ChangesetId;
        }

        /// <summary>
        /// Tries suffixes from 0 upward until no branch with that full name exists. Example: with
        /// "task1-0" taken, it returns "task1-1". Only the short name is returned; CreateBranch
        /// places it under the loaded branch.
        /// </summary>
        static string GetValidName(
            RepId repId, BranchInfo loadedBranch, string brShortName, IBranchHandler brHandler)
        {
            int nMax = 0;
            string shortname;
            BranchInfo brInfo = null;

            do
            {
                shortname = brShortName + "-" + nMax++;
                string proposedname = GetTargetBranchName(loadedBranch, shortname);

                brInfo = brHandler.GetBranchInfoByName(repId, proposedname);
            } while (brInfo != null);

            return shortname;
        }

        static string GetTargetBranchName(BranchInfo parent, string shortname)
        {
            return parent.Name + '/' + shortname;
        }

        /// <summary>
        /// Throws BR_NOT_FOUND only when the branch is absent and expansion is disallowed; with
        /// expansion allowed it can return null.
        /// </summary>
        static BranchInfo GetBranchInfo(
            RepositoryInfo repInfo, Guid br, bool bAllowBranchExpansion, IBranchHandler brHandler)
        {
            BranchInfo brInfo = brHandler.GetBranchInfo(repInfo.Id, br);

            if (brInfo == null && !bAllowBranchExpansion)
            {
                throw new CmException(
                    "BR_NOT_FOUND", br + "@" + repInfo.GetRepSpec());
            }

            return brInfo;
        }

        static void UpdateExpansionRule(
            CmnExpansionRule rule, string xlinkCmPath, IExpansionRulesUpdater rulesUpdater)
        {
            // A null updater means rules are not persisted; the branch result is unaffected.
            if (rulesUpdater == null)
                return;

            rulesUpdater.UpdateExpansionRule(xlinkCmPath, rule);
        }

        /// <summary>
        /// Returns the text after the last '/': "/main/task1" gives "task1". A name without '/' or
        /// ending in '/' gives an empty string.
        /// </summary>
        static string GetBranchName(string fullBranchName)
        {
            int nMax = fullBranchName.LastIndexOf("/");
            if (nMax == -1 || nMax + 1 == fullBranchName.Length)
                return string.Empty;

            return fullBranchName.Substring(nMax + 1);
        }

        /// <summary>
        /// Receives each rule the expander decides to keep, with the xlink's cm path.
        /// </summary>
        public interface IExpansionRulesUpdater
        {
            void UpdateExpansionRule(string xlinkCmPath, CmnExpansionRule newRule);
        }
    }
}
