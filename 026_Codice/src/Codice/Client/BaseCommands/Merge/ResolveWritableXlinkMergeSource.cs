/*
 * Builds the merge source for merging inside a writable xlink, using the container merge and the
 * xlink conflict. Source and destination changesets come from IResolveXlinkChangeset, which maps
 * an xlink to a changeset in the xlinked repository. Which xlink is used depends on whether the
 * merge is subtractive or a copy merge. A manual ancestor other than -1 is kept; otherwise an
 * ancestor is computed only for interval or manual merges. For a subtractive merge the source and
 * ancestor swap roles: the source comes from the base xlink and the ancestor from the changed
 * xlink.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge
{
    public class ResolveWritableXlinkMergeSource
    {
        /// <summary>
        /// Implementations return the changeset id that the given xlink points to in the given
        /// repository.
        /// </summary>
        public interface IResolveXlinkChangeset
        {
            long Resolve(RepositoryInfo repInfo, Xlink xlink);
        }

        internal static CM.Common.MergeSource GetMergeSource(
            CM.Common.MergeSource containerMergeSource,
            WritableXlinkConflict conflict,
            RepositoryInfo xlinkRepInfo,
            long dstBranchId,
            long manualAncestorCsetId,
            IResolveXlinkChangeset xlinkCsetResolver)
        {
            CM.Common.MergeSource result = new CM.Common.MergeSource();

            result.ancestorCsetId = manualAncestorCsetId;
            result.mergeOptions = containerMergeSource.mergeOptions;
            result.repInfo = xlinkRepInfo;
            result.dstBrId = dstBranchId;
            result.srcCsetId = GetSourceChangesetId(
                containerMergeSource, result.repInfo, conflict.Src, xlinkCsetResolver);
            result.dstCsetId = GetDestinationChangesetId(
                result.repInfo, conflict, xlinkCsetResolver);

            // Any ancestor other than -1 is returned as given, skipping the restore check and the
            // ancestor computation below.
            if (result.ancestorCsetId != -1)
                return result;

            // Subtracting a change whose source has no base xlink adds the Manual option. That
            // makes NeedProvideAncestor true, so an ancestor is then computed.
            if (IsRestoringDeletedXlink(result.mergeOptions, conflict))
            {
                result.mergeOptions|= MergeOptions.Manual;
            }

            if (NeedProvideAncestor(result.mergeOptions))
            {
                result.ancestorCsetId = GetAncestorChangesetId(
                    containerMergeSource, result.repInfo, conflict.Src, xlinkCsetResolver);
            }

            return result;
        }

        /// <summary>
        /// Subtractive merges take the source from the base xlink, and all other merges take it
        /// from the changed xlink.
        /// </summary>
        static long GetSourceChangesetId(
            CM.Common.MergeSource containerSource,
            RepositoryInfo repInfo,
            DiffXlinkChanged srcDiff,
            IResolveXlinkChangeset xlinkCsetResolver)
        {
            if (MergeOptionsChecker.IsSubstractive(containerSource.mergeOptions))
            {
                return GetBaseChangesetId(repInfo, srcDiff, xlinkCsetResolver);
            }

            return xlinkCsetResolver.Resolve(
                repInfo, srcDiff.Xlink);
        }

        static long GetDestinationChangesetId(
            RepositoryInfo repInfo,
            WritableXlinkConflict conflict,
            IResolveXlinkChangeset xlinkCsetResolver)
        {
            // A copy merge uses the source diff's base as the destination instead of resolving the
            // destination xlink.
            if (conflict.IsCopyMerge)
            {
                return GetBaseChangesetId(repInfo, conflict.Src, xlinkCsetResolver);
            }

            return xlinkCsetResolver.Resolve(
                repInfo, conflict.Dst.Xlink);
        }

        static long GetAncestorChangesetId(
            CM.Common.MergeSource containerSource,
            RepositoryInfo repInfo,
            DiffXlinkChanged srcDiff,
            IResolveXlinkChangeset xlinkCsetResolver)
        {
            // Mirror of GetSourceChangesetId: subtractive merges use the changed xlink here and
            // the base everywhere else.
            if (MergeOptionsChecker.IsSubstractive(containerSource.mergeOptions))
            {
                return xlinkCsetResolver.Resolve(
                    repInfo, srcDiff.Xlink);
            }

            return GetBaseChangesetId(repInfo, srcDiff, xlinkCsetResolver);
        }

        static bool NeedProvideAncestor(MergeOptions options)
        {
            return MergeOptionsChecker.IsInterval(options) ||
                MergeOptionsChecker.IsManual(options);
        }

        static bool IsRestoringDeletedXlink(MergeOptions options, WritableXlinkConflict conflict)
        {
            if (!MergeOptionsChecker.IsSubstractive(options))
                return false;

            return conflict.Src.BaseXlink == null;
        }

        /// <summary>
        /// An added xlink has no base, so 0 is returned instead of resolving BaseXlink.
        /// </summary>
        static long GetBaseChangesetId(
            RepositoryInfo repInfo,
            DiffXlinkChanged srcDiff,
            IResolveXlinkChangeset xlinkCsetResolver)
        {
            if (srcDiff.Status == Difference.DiffNodeStatus.Added)
            {
                return 0;
            }

            return xlinkCsetResolver.Resolve(
                repInfo, srcDiff.BaseXlink);
        }
    }
}
