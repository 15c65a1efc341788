/*
 * Guards merge operations against a mount's transformer rules. Adds and move destinations are
 * refused when a Delete or Move rule frees that cm path. Deletes are refused when a rule lies
 * inside the path, and moving an item that a Move rule targets is refused. Each refusal throws
 * CmClientException naming the rule. Two lookups are built lazily from this mount's rules: path to
 * rule, using the platform path comparer, and item id to Move rule. ApplyMove rewrites the rules
 * after a move and drops the path cache when any rule changed.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer.Tree;

namespace Codice.Client.BaseCommands.Merge
{
    internal class TransformerRulesChecker
    {
        internal TransformerRulesChecker(
            MountPointWithPath mount,
            IList<ExtendedTransformerRule> rules)
        {
            mMount = mount;
            // Null rules become an empty list, so IsEmpty is true and every check returns at once.
            mRules = rules ?? new List<ExtendedTransformerRule>(0);
        }

        internal bool IsEmpty { get { return mRules.Count == 0; } }

        internal void CheckAddRestriction(string cmPath)
        {
            if (IsEmpty)
                return;

            ExtendedTransformerRule rule = GetRuleThatFreesPath(cmPath);
            if (rule == null)
                return;

            throw new CmClientException(
                "MERGE_ADD_NOT_ALLOWED_PATH_FREE_BY_RULE", cmPath, rule.Rule);
        }

        internal void CheckDeleteRestriction(string cmPath)
        {
            if (IsEmpty)
                return;

            // The finder is given the full rule list, not only the rules of this mount.
            ExtendedTransformerRule rule =
                TransformerRuleFinder.GetRuleInsidePath(cmPath, mRules);

            if (rule == null)
                return;

            throw new CmClientException(
                "MERGE_DELETE_NOT_ALLOWED_RULE_INSIDE", cmPath, rule.Rule);
        }

        internal void CheckMoveRestriction(string srcCmPath, string dstCmPath, object itemId)
        {
            if (IsEmpty)
                return;

            // The moved-item check runs first, so its error is the one raised when both would
            // fail.
            CheckMoveTransformedItemRestriction(srcCmPath, itemId);
            CheckMoveToDstFreeByRuleRestriction(srcCmPath, dstCmPath);
        }

        void CheckMoveTransformedItemRestriction(string srcCmPath, object itemId)
        {
            ExtendedTransformerRule movedRule = GetMovedRuleByItem(itemId);
            if (movedRule == null)
                return;

            throw new CmClientException(
                "MERGE_MOVE_NOT_ALLOWED_TRANSFORMED_ITEM", srcCmPath, movedRule.Rule);
        }

        void CheckMoveToDstFreeByRuleRestriction(string srcCmPath, string dstCmPath)
        {
            ExtendedTransformerRule rule = GetRuleThatFreesPath(dstCmPath);
            if (rule == null)
                return;

            throw new CmClientException(
                "MERGE_MOVE_NOT_ALLOWED_PATH_FREE_BY_RULE",
                srcCmPath, dstCmPath, rule.Rule);
        }

        internal void ApplyMove(string srcCmPath, string dstCmPath)
        {
            if (IsEmpty)
                return;

            bool hasModifiedRules;
            // The rule list is replaced by the applier's result, and later checks use the
            // rewritten rules.
            mRules = TransformerRulesMoveApplier.ApplyMove(
                srcCmPath, dstCmPath, mRules, out hasModifiedRules);

            if (hasModifiedRules)
                mPathsFreeByRule = null;
        }

        ExtendedTransformerRule GetMovedRuleByItem(object itemId)
        {
            if (mMovedRulesByItem == null)
                mMovedRulesByItem = BuildMovedRulesByItemCache();

            ExtendedTransformerRule rule;
            if (mMovedRulesByItem.TryGetValue(itemId, out rule))
                return rule;

            return null;
        }

        Dictionary<object, ExtendedTransformerRule> BuildMovedRulesByItemCache()
        {
            Dictionary<object, ExtendedTransformerRule> result =
                new Dictionary<object, ExtendedTransformerRule>();

            foreach (ExtendedTransformerRule rule in mRules)
            {
                if (!rule.MountId.Equals(mMount.Id))
                    continue;

                if (rule.Rule.Transformation != Transformations.Move)
                    continue;

                // Dictionary.Add throws if two Move rules of this mount share an item id.
                result.Add(rule.ItemId, rule);
            }

            return result;
        }

        ExtendedTransformerRule GetRuleThatFreesPath(string cmPath)
        {
            if (mPathsFreeByRule == null)
                mPathsFreeByRule = BuildPathsFreeByRuleCache();

            ExtendedTransformerRule rule;
            if (mPathsFreeByRule.TryGetValue(cmPath, out rule))
                return rule;

            return null;
        }

        Dictionary<string, ExtendedTransformerRule> BuildPathsFreeByRuleCache()
        {
            Dictionary<string, ExtendedTransformerRule> result =
                new Dictionary<string, ExtendedTransformerRule>(
                    PathHelper.GetPathComparer());

            foreach (ExtendedTransformerRule rule in mRules)
            {
                if (!rule.MountId.Equals(mMount.Id))
                    continue;

                switch (rule.Rule.Transformation)
                {
                    case Transformations.MakeRoot:
                        break;//this rule doesn't free the path
                    case Transformations.Delete:
                    case Transformations.Move:
                        // Two rules of this mount with the same path make Add throw.
                        result.Add(rule.Rule.Path, rule);
                        break;
                    default:
                        // An unknown transformation fails when the cache is first built, that is,
                        // on the first add or move-destination check.
                        throw new NotSupportedException(
                            string.Format("Not supported rule {0}", rule));
                }
            }

            return result;
        }

        MountPointWithPath mMount;

        IList<ExtendedTransformerRule> mRules;
        Dictionary<string, ExtendedTransformerRule> mPathsFreeByRule;
        Dictionary<object, ExtendedTransformerRule> mMovedRulesByItem;
    }
}
