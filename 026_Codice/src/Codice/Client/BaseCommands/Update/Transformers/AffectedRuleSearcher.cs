/*
 * Finds the first transformer rule that a pending merge change would affect. SearchAffectedRule
 * walks the adds, then the moves, then the deletes of a MergeTreeResult. It turns each relative
 * path into a full path through the mount and returns the first matching change and rule pair, or
 * null. Each rule is held as a NormalizedRuleInfo: the NormalizedRule is used for matching, while
 * the WkRule is what the caller gets back. Only Move rules carry a Destination, so the other
 * transformations are matched by their Path alone.
 */
using System.Collections.Generic;

using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Update.Transformers
{
    /// <summary>
    /// An immutable pair made of the merge change and the rule it hit, with both fields set only by
    /// the constructor.
    /// </summary>
    public class AffectedRuleInfo
    {
        public readonly Difference ChangeToApply;
        public readonly ExtendedTransformerRule TransformerRule;

        internal AffectedRuleInfo(
            Difference changeToApply,
            ExtendedTransformerRule transformerRule)
        {
            ChangeToApply = changeToApply;
            TransformerRule = transformerRule;
        }
    }

    public class AffectedRuleSearcher
    {
        public AffectedRuleSearcher(IList<NormalizedRuleInfo> rules)
        {
            mRules = rules;
        }

        public AffectedRuleInfo SearchAffectedRule(
            Codice.Client.Commands.MountPointWithPath mount,
            MergeTreeResult merges)
        {
            // With no rules or no merge result there is nothing to match, so null is returned
            // without touching the mount.
            if (mRules == null ||
                mRules.Count == 0)
                return null;

            if (merges == null)
                return null;

            ExtendedTransformerRule rule;

            // The search order is adds, then moves, then deletes, and the first hit returns at
            // once. An add matching a rule therefore wins over any later move or delete that also
            // matches.
            foreach (DiffChanged addChanged in merges.AddsToApply)
            {
                rule = GetAffectedRuleByAdded(mount, addChanged);

                if (rule != null)
                    return new AffectedRuleInfo(addChanged, rule);
            }

            foreach (DiffMoved movChanged in merges.MovesToApply)
            {
                rule = GetAffectedRuleByMoved(mount, movChanged);

                if (rule != null)
                    return new AffectedRuleInfo(movChanged, rule);
            }

            foreach (DiffChanged deleteChanged in merges.DeletesToApply)
            {
                rule = GetAffectedRuleByDeleted(mount, deleteChanged);

                if (rule != null)
                    return new AffectedRuleInfo(deleteChanged, rule);
            }

            return null;
        }

        /// <summary>
        /// An add is affected only by a Move rule whose Destination is the same path as the added
        /// item, tested with IsSameCleanPath rather than containment. Rules of every other
        /// transformation are ignored here.
        /// </summary>
        ExtendedTransformerRule GetAffectedRuleByAdded(
            Codice.Client.Commands.MountPointWithPath mount,
            DiffChanged add)
        {
            string pathToCheck = mount.GetFullCmPath(add.Path);

            foreach (NormalizedRuleInfo info in mRules)
            {
                if (info.NormalizedRule.Transformation !=
                    Transformations.Move)
                    continue;

                // The cast assumes every rule whose Transformation is Move is a
                // TransformerMoveRule. Any other type throws InvalidCastException.
                TransformerMoveRule moveRule =
                    (TransformerMoveRule)info.NormalizedRule;

                if (PathHelper.IsSameCleanPath(
                    moveRule.Destination, pathToCheck))
                {
                    return info.WkRule;
                }
            }

            return null;
        }

        /// <summary>
        /// A move is matched on both ends. The source is tested against every rule's Path. For Move
        /// rules, the source is also tested for containment in the Destination, and the move target
        /// is tested for equality with it.
        /// </summary>
        ExtendedTransformerRule GetAffectedRuleByMoved(
            Codice.Client.Commands.MountPointWithPath mount,
            DiffMoved mv)
        {
            string srcPath = mount.GetFullCmPath(mv.SrcPath);
            string dstPath = mount.GetFullCmPath(mv.DstPath);

            foreach (NormalizedRuleInfo info in mRules)
            {
                // This test runs before the Move filter, so a rule of any transformation can match
                // a move through its Path.
                if (PathHelper.IsContainedOn(info.NormalizedRule.Path, srcPath))
                    return info.WkRule;

                if (info.NormalizedRule.Transformation !=
                    Transformations.Move)
                    continue;

                TransformerMoveRule moveRule =
                    (TransformerMoveRule)info.NormalizedRule;

                if (PathHelper.IsContainedOn(moveRule.Destination, srcPath))
                    return info.WkRule;

                // Only the move target gets an exact-path test. Its containment under a
                // Destination is not checked.
                if (PathHelper.IsSameCleanPath(moveRule.Destination, dstPath))
                    return info.WkRule;
            }

            return null;
        }

        /// <summary>
        /// A delete uses the same two containment tests as a move source, Path for any rule and
        /// Destination for Move rules, with no exact-path test.
        /// </summary>
        ExtendedTransformerRule GetAffectedRuleByDeleted(
            Codice.Client.Commands.MountPointWithPath mount,
            DiffChanged del)
        {
            string pathToCheck = mount.GetFullCmPath(del.Path);

            foreach (NormalizedRuleInfo info in mRules)
            {
                if (PathHelper.IsContainedOn(
                    info.NormalizedRule.Path, pathToCheck))
                {
                    return info.WkRule;
                }

                if (info.NormalizedRule.Transformation !=
                    Transformations.Move)
                    continue;

                TransformerMoveRule moveRule =
                    (TransformerMoveRule)info.NormalizedRule;

                if (PathHelper.IsContainedOn(
                    moveRule.Destination, pathToCheck))
                {
                    return info.WkRule;
                }
            }

            return null;
        }

        IList<NormalizedRuleInfo> mRules;
    }

    /// <summary>
    /// Pairs a rule as given (WkRule) with the rule used for matching (NormalizedRule). The
    /// matching rule starts as wkRule.Rule, so a null wkRule throws in the constructor.
    /// </summary>
    public class NormalizedRuleInfo
    {
        public NormalizedRuleInfo(ExtendedTransformerRule wkRule)
        {
            mWkRule = wkRule;
            mNormalizedRule = wkRule.Rule;
        }

        public ExtendedTransformerRule WkRule
        {
            get { return mWkRule; }
        }

        public TransformerRule NormalizedRule
        {
            get { return mNormalizedRule; }
        }

        /// <summary>
        /// Replaces only the rule used for matching. WkRule, which the searcher returns, stays
        /// unchanged.
        /// </summary>
        public void UpdateNormalizedRule(TransformerRule normalizedRule)
        {
            mNormalizedRule = normalizedRule;
        }

        TransformerRule mNormalizedRule;
        ExtendedTransformerRule mWkRule;
    }
}
