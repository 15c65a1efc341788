/*
 * Holds one workspace's transformer-rule checks and updates and reads the current rules from the
 * cached workspace tree on every call. Undo, move, delete and add operations call the Check
 * methods first; these throw CmClientException when a rule conflicts and return silently when
 * there are no rules. ApplyMoveOnRules rewrites rule paths after a move and writes them back only
 * when something changed.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;

namespace Codice.CM.WorkspaceServer.Tree
{
    /// <summary>
    /// Applies the  operation of the user on the transformer rules and checks if it is allowed.
    /// </summary>
    internal class TransformerRulesOperations
    {
        internal TransformerRulesOperations(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        /// <summary>
        /// Call this after the tree move has been done, so the stored rules follow the moved paths.
        /// </summary>
        internal void ApplyMoveOnRules(string srcCmPath, string dstCmPath)
        {
            IList<ExtendedTransformerRule> rules = GetTransformerRules();

            if (AreRulesEmtpy(rules))
                return;

            bool bAreRulesChanged;
            IList<ExtendedTransformerRule> changedRules =
                TransformerRulesMoveApplier.ApplyMove(
                    srcCmPath, dstCmPath, rules, out bAreRulesChanged);

            // Nothing is written back when no rule referenced the moved path.
            if (!bAreRulesChanged)
                return;

            SaveChangedTransformerRules(changedRules);
        }

        internal void CheckDeleteRestrictions(string cmPath)
        {
            IList<ExtendedTransformerRule> rules = GetTransformerRules();

            // Only null is tested here. An empty list is still safe, because the finder then
            // returns null.
            if (rules == null)
                return;

            // Deletion is blocked if any non-MakeRoot rule's path, or any move rule's destination,
            // lies in the deleted path. An exact match is not required.
            ExtendedTransformerRule insideRule =
                TransformerRuleFinder.GetRuleInsidePath(cmPath, rules);

            if (insideRule == null)
                return;

            throw new CmClientException(
                "DELETE_NOT_ALLOWED_TRANSFOMER_RULE_INSIDE",
                cmPath, insideRule.Rule);
        }

        internal void CheckMoveRestrictions(string srcCmPath, string dstCmPath)
        {
            IList<ExtendedTransformerRule> rules = GetTransformerRules();

            if (AreRulesEmtpy(rules))
                return;

            // The moved source is checked first, so a transformed item reports that error even if
            // the destination is also free by a rule.
            CheckMoveTransformedItemRestriction(srcCmPath, rules);
            CheckMoveToDstFreeByRuleRestriction(srcCmPath, dstCmPath, rules);
        }

        internal void CheckAddRestrictions(AddInfo info)
        {
            IList<ExtendedTransformerRule> rules = GetTransformerRules();

            if (AreRulesEmtpy(rules))
                return;

            // info.Name is a client path, so it is converted to a cm path before it is compared
            // with rule paths.
            string cmPath = WorkspacePath.ClientToCM(info.Name, mWkInfo.ClientPath);

            ExtendedTransformerRule rule = GetRuleInPath(cmPath, rules);

            if (rule == null)
                return;

            throw new CmClientException(
                "ADD_NOT_ALLOWED_PATH_IS_FREE_BY_TRANSFORMER_RULE",
                cmPath, rule.Rule);
        }

        /// <summary>
        /// Throws when the item being moved is itself the destination of a move rule, compared with
        /// IsSamePath as an exact path match.
        /// </summary>
        void CheckMoveTransformedItemRestriction(
            string srcCmPath,
            IList<ExtendedTransformerRule> rules)
        {
            foreach (ExtendedTransformerRule rule in rules)
            {
                if (rule.Rule.Transformation != Transformations.Move)
                    continue;

                if (!PathHelper.IsSamePath(
                    ((TransformerMoveRule)rule.Rule).Destination, srcCmPath))
                {
                    continue;
                }

                throw new CmClientException(
                    "MOVE_NOT_ALLOWED_FOR_TRANSFORMED_ITEM", srcCmPath, rule.Rule);
            }
        }

        /// <summary>
        /// Throws when the destination path equals the path of a non-MakeRoot rule, since that path
        /// is considered freed by the rule.
        /// </summary>
        void CheckMoveToDstFreeByRuleRestriction(
            string srcCmPath,
            string dstCmPath,
            IList<ExtendedTransformerRule> rules)
        {
            ExtendedTransformerRule rule = GetRuleInPath(dstCmPath, rules);

            if (rule == null)
                return;

            throw new CmClientException(
                "MOVE_NOT_ALLOWED_PATH_IS_FREE_BY_TRANSFORMER_RULE",
                srcCmPath, dstCmPath, rule.Rule);
        }

        /// <summary>
        /// Unlike TransformerRuleFinder.GetRuleInsidePath, this requires an exact path match and
        /// ignores move destinations.
        /// </summary>
        ExtendedTransformerRule GetRuleInPath(
            string cmPath, IList<ExtendedTransformerRule> rules)
        {
            foreach (ExtendedTransformerRule rule in rules)
            {
                if (rule.Rule.Transformation == Transformations.MakeRoot)
                    continue;

                if (PathHelper.IsSamePath(rule.Rule.Path, cmPath))
                    return rule;
            }

            return null;
        }

        bool AreRulesEmtpy(IList<ExtendedTransformerRule> rules)
        {
            return rules == null || rules.Count == 0;
        }

        IList<ExtendedTransformerRule> GetTransformerRules()
        {
            return WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                UnsafeGetTransformerRules();
        }

        void SaveChangedTransformerRules(
            IList<ExtendedTransformerRule> changedRules)
        {
            WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                UpdateChangedTransformerRules(changedRules);
        }

        WorkspaceInfo mWkInfo;
    }
}
