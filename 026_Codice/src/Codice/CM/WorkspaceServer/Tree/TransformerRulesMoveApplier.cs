/*
 * Rewrites transformer rules after an item moves from srcCmPath to dstCmPath. Every rule path or
 * move destination that lies in the source path has its source prefix replaced by the destination.
 * Untouched rules are passed through as the same instance, so the caller learns from a flag
 * whether anything was rewritten and can skip saving.
 */
using System.Collections.Generic;

using Codice.Client.Commands.TransformerRule;

namespace Codice.CM.WorkspaceServer.Tree
{
    public static class TransformerRulesMoveApplier
    {
        public static IList<ExtendedTransformerRule> ApplyMove(
            string srcCmPath,
            string dstCmPath,
            IList<ExtendedTransformerRule> rules,
            out bool bAreRulesChanged)
        {
            // The result keeps the input order and count, with one entry per input rule, whether
            // rewritten or not.
            IList<ExtendedTransformerRule> result =
                new List<ExtendedTransformerRule>(rules.Count);
            bAreRulesChanged = false;

            foreach (ExtendedTransformerRule rule in rules)
            {
                ExtendedTransformerRule newRule = ApplyMoveOnRule(
                    rule, srcCmPath, dstCmPath);

                result.Add(newRule);

                // The helpers return the original instance when nothing applies, so a reference
                // mismatch is enough to detect a rewrite.
                bAreRulesChanged = bAreRulesChanged || !ReferenceEquals(newRule, rule);
            }

            return result;
        }

        static ExtendedTransformerRule ApplyMoveOnRule(
            ExtendedTransformerRule rule, string srcCmPath, string dstCmPath)
        {
            switch (rule.Rule.Transformation)
            {
                case Transformations.MakeRoot:
                    return rule;

                case Transformations.Delete:
                    return ApplyMoveOnDeleteRule(rule, srcCmPath, dstCmPath);

                case Transformations.Move:
                    return ApplyMoveOnMoveRule(rule, srcCmPath, dstCmPath);

                // Any transformation other than MakeRoot, Delete and Move throws, so a new rule
                // kind makes every move fail until it is handled here.
                default:
                    throw new System.NotSupportedException(
                        string.Format("Not supported rule {0}.", rule));
            }
        }

        static ExtendedTransformerRule ApplyMoveOnDeleteRule(
            ExtendedTransformerRule rule, string srcCmPath, string dstCmPath)
        {
            // A rule outside the moved path is returned as is, which keeps reference equality for
            // the caller's change flag.
            if (!Codice.Client.Common.WorkspacePath.InCmPath(
                rule.Rule.Path, srcCmPath))
                return rule;

            // A new rule is built rather than the old one mutated, so the input list is left
            // unchanged.
            return new ExtendedTransformerRule(
                rule.MountId,
                rule.ItemId,
                new TransformerDeleteRule(GetNewPath(
                    rule.Rule.Path, srcCmPath, dstCmPath)));
        }

        static ExtendedTransformerRule ApplyMoveOnMoveRule(
           ExtendedTransformerRule rule, string srcCmPath, string dstCmPath)
        {
            TransformerMoveRule transformMoveRule = (TransformerMoveRule)rule.Rule;

            string newPath = null;
            if (Codice.Client.Common.WorkspacePath.InCmPath(
                transformMoveRule.Path, srcCmPath))
            {
                newPath = GetNewPath(transformMoveRule.Path, srcCmPath, dstCmPath);
            }

            string newDestination = null;
            if (Codice.Client.Common.WorkspacePath.InCmPath(
                transformMoveRule.Destination, srcCmPath))
            {
                newDestination = GetNewPath(
                    transformMoveRule.Destination, srcCmPath, dstCmPath);
            }

            // Path and destination are checked separately, so a rule can have only one side
            // rewritten. The other side keeps its old value through the ?? fallbacks.
            if (newPath == null && newDestination == null)
                return rule;

            return new ExtendedTransformerRule(rule.MountId, rule.ItemId,
                new TransformerMoveRule(
                    newPath ?? transformMoveRule.Path,
                    newDestination ?? transformMoveRule.Destination));
        }

        /// <summary>
        /// Swaps the prefix by length and relies on cmPath starting with oldPath, as the InCmPath
        /// checks ensure. For example, cmPath "/src/a/b.txt", oldPath "/src" and newPath "/lib"
        /// give "/lib" plus "/a/b.txt", which is "/lib/a/b.txt".
        /// </summary>
        static string GetNewPath(string cmPath, string oldPath, string newPath)
        {
            return newPath + cmPath.Substring(oldPath.Length);
        }
    }
}
