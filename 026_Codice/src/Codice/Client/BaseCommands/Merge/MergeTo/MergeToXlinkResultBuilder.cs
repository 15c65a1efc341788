/*
 * Builds the resulting xlink diff for a writable xlink conflict. It first merges the expansion
 * rules, then clones one xlink, sets the merged rules on the clone and wraps it in a
 * DiffXlinkChanged. The xlink is chosen in order: the destination xlink if the destination changed
 * it; otherwise the source's base xlink; otherwise the source xlink, marked as Added with a fixed
 * changeset GUID. Cloning leaves the conflict's own xlink objects unmodified.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge.MergeTo
{
    internal static class MergeToXlinkResultBuilder
    {
        internal static DiffXlinkChanged BuildResultXlinkDiff(
            RepositorySpec parentRepSpec,
            RepositorySpec xlinkRepSpec,
            string xlinkPath,
            BranchInfo parentBrInfo,
            WritableXlinkConflict conflict)
        {
            IList<ExpansionRule> mergedExpansionRules =
                ExpansionRulesMergeResolver.MergeExpansionRulesFromWritableXlinkConflict(
                    parentRepSpec, xlinkRepSpec, xlinkPath, conflict, parentBrInfo);

            // The destination side wins: its xlink is the starting point, and its old xlink and
            // protection are kept as the diff's base.
            if (conflict.Dst != null)
            {
                return new DiffXlinkChanged(
                    BuildXlinkResult(conflict.Dst.Xlink, mergedExpansionRules),
                    conflict.Dst.ItemFSProtection,
                    conflict.Dst.Path,
                    conflict.Dst.ParentItemId,
                    Difference.DiffNodeStatus.Changed,
                    conflict.Dst.Xlink,
                    conflict.Dst.BaseItemFSProtection);
            }

            // With no base xlink the item is new on the source, so the result is an Added diff
            // with no base xlink.
            if (conflict.Src.BaseXlink == null)
            {
                return new DiffXlinkChanged(
                    BuildXlinkZeroResult(conflict.Src.Xlink, mergedExpansionRules),
                    conflict.Src.ItemFSProtection,
                    conflict.Src.Path,
                    conflict.Src.ParentItemId,
                    Difference.DiffNodeStatus.Added);
            }

            // Otherwise the source's base xlink is the starting point and also serves as the
            // diff's base.
            return new DiffXlinkChanged(
                BuildXlinkResult(conflict.Src.BaseXlink, mergedExpansionRules),
                conflict.Src.ItemFSProtection,
                conflict.Src.Path,
                conflict.Src.ParentItemId,
                Difference.DiffNodeStatus.Changed,
                conflict.Src.BaseXlink,
                conflict.Src.BaseItemFSProtection);
        }

        static Xlink BuildXlinkResult(Xlink parentXlink, IList<ExpansionRule> expansionRules)
        {
            Xlink result = parentXlink.CloneXlink();
            result.ExpansionRules = expansionRules;
            return result;
        }

        static Xlink BuildXlinkZeroResult(Xlink srcXlink, IList<ExpansionRule> expansionRules)
        {
            Xlink result = srcXlink.CloneXlink();
            result.ExpansionRules = expansionRules;
            // A new xlink gets this fixed changeset GUID instead of the source's.
            result.ChangesetGuid = new System.Guid("0497ef04-4c81-4090-8458-649885400c84");
            return result;
        }
    }
}
