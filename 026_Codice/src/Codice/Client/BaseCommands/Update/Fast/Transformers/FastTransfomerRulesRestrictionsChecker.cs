/*
 * Checks that a merge result has no conflict touching what the transformer rules restrict. The
 * rules are normalized once into a searcher at build time. CheckMergeOperations throws a
 * CmClientException naming the offending change and the rule. After that check passes, it recurses
 * into each resolved xlink conflict that carries an exploded merge. Each such xlink gets its own
 * mount point, so paths in errors stay full repository paths.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Utils;
using System.Collections.Generic;
using Codice.Client.BaseCommands.Update.Transformers;

namespace Codice.Client.BaseCommands.Update.Fast.Transformers
{
    public class FastTransfomerRulesRestrictionsChecker
    {
        private FastTransfomerRulesRestrictionsChecker(AffectedRuleSearcher searcher)
        {
            mSearcher = searcher;
        }

        /// <summary>
        /// Normalizing here lets every later check, including the nested xlink checks, reuse one
        /// searcher.
        /// </summary>
        public static FastTransfomerRulesRestrictionsChecker Build(IList<ExtendedTransformerRule> rules)
        {
            IList<NormalizedRuleInfo> normalizedRules = RulesNormalizer.NormalizeRules(rules);
            return new FastTransfomerRulesRestrictionsChecker(
                new AffectedRuleSearcher(normalizedRules));
        }

        public void CheckMergeOperations(MountPointWithPath mount, MergeResult merges)
        {
            // Returning here also skips the xlink recursion, since the xlink conflicts live in
            // this same conflict set.
            if (merges.ResultConflicts == null)
                return;

            AffectedRuleInfo affectedRule = mSearcher.SearchAffectedRule(
                mount, merges.ResultConflicts);

            // One affected rule aborts the whole check, including any xlinks not yet visited.
            if (affectedRule != null)
                throw BuildRestrictionError(mount, affectedRule);

            // Both read-only and writable xlinks are walked; ExplodeXlinkChanges skips those
            // without an exploded merge.
            foreach (ReadonlyXlinkConflict readonlyXlink in merges.ResultConflicts.ReadonlyXlinkConflicts)
                ExplodeXlinkChanges(mount, readonlyXlink);

            foreach (WritableXlinkConflict writableXlink in merges.ResultConflicts.WritableXlinkConflicts)
                ExplodeXlinkChanges(mount, writableXlink);
        }

        CmClientException BuildRestrictionError(
            MountPointWithPath mount, AffectedRuleInfo affectedRule)
        {
            return new CmClientException("FAST_NOT_ALLOWED_RULE_RESTRICION",
                GetChangeString(mount, affectedRule.ChangeToApply),
                affectedRule.TransformerRule.Rule);
        }

        /// <summary>
        /// Formats a change as a status letter plus full path: a deleted diff reads "D " followed
        /// by the mount's full path for it, and a move shows both ends joined by an arrow.
        /// </summary>
        string GetChangeString(MountPointWithPath mount, Difference diff)
        {
            switch (diff.Status)
            {
                case Difference.DiffNodeStatus.Added:
                    return "A " + mount.GetFullCmPath(diff.Path);
                case Difference.DiffNodeStatus.Deleted:
                    return "D " + mount.GetFullCmPath(diff.Path);
                case Difference.DiffNodeStatus.Moved:
                    DiffMoved moved = (DiffMoved)diff;
                    return "M " + mount.GetFullCmPath(moved.SrcPath)
                         + " -> " + mount.GetFullCmPath(moved.DstPath);
                default:
                    // Any other status throws here, so the caller gets a NotSupportedException
                    // instead of the restriction error.
                    throw new System.NotSupportedException(
                        string.Format("Not suppported change {0}", diff.Status));
            }
        }

        void ExplodeXlinkChanges(MountPointWithPath parentMount, DirectoryConflict xlinkConflict)
        {
            if (!xlinkConflict.IsResolved()) // if it's not resolved, it won't affect the merge result
                return;

            // Only conflicts exposing an exploded merge result carry nested changes worth
            // checking.
            IExplodedXlinkConflict explodedXlink = xlinkConflict as IExplodedXlinkConflict;

            if (explodedXlink == null)
                return;

            MountPointWithPath xlinkMount = BuildExplodedXlinkMountPoint(
                parentMount, explodedXlink);

            // This recursion checks the xlinked repository's own merge, so nested xlinks are
            // walked to any depth.
            CheckMergeOperations(xlinkMount, explodedXlink.XlinkMergeResult);
        }

        MountPointWithPath BuildExplodedXlinkMountPoint(
            MountPointWithPath parentMount,
            IExplodedXlinkConflict conflict)
        {
            // The id pairs the xlink GUID with the parent mount id, and the path is the xlink's
            // full path in the parent.
            return new MountPointWithPath(
                MountPointId.BuildForXlink(conflict.Src.Xlink.GUID, parentMount.Id),
                conflict.XlinkMergeSource.repInfo.GetRepSpec(),
                parentMount.GetFullCmPath(
                    conflict.Src.Path));
        }

        AffectedRuleSearcher mSearcher;
    }
}
