/*
 * Builds a merge result for an xlinked subtree without a three-way merge. It asks the server for a
 * subtree diff between two changesets under a root path and sorts each difference into the moves,
 * deletes, adds, protection changes, modified files or writable-xlink conflicts of a
 * MergeTreeResult. The ancestor reported is the one already held in the merge source. Each
 * writable xlink found is given its own MergeSource and merged through the supplied IMergeFinder.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands.Merge;

using Codice.Client.Common.Xlinks;
using static Codice.Client.BaseCommands.FastUpdateCmdImpl;

namespace Codice.Client.BaseCommands
{
    internal static class FastUpdateReadonlySubtreeMergeFinder
    {
        internal static MergeResult FindMerge(
            WorkspaceInfo wkInfo,
            MergeSource xlinkMergeSource,
            string rootPath,
            IConnectionProvider connectionProvider, 
            IMergeFinder mergeFinder)
        {
            // The destination changeset id is passed before the source id, scoped to rootPath and
            // using secured trees.
            DiffResult diffResult = connectionProvider.GetItemHandler(
                xlinkMergeSource.repInfo.Server).
                SubtreeDiff(
                    xlinkMergeSource.repInfo.Id, 
                    xlinkMergeSource.dstCsetId,
                    xlinkMergeSource.srcCsetId,
                    rootPath,
                    CM.Common.Merge.DiffModifiers.UseSecuredTrees);

            // The status is set to AncestorCalculated directly, reusing the merge source's
            // ancestor id instead of computing one.
            return new MergeResult()
            {
                AncestorCsetIds = new long[] { xlinkMergeSource.ancestorCsetId },
                ResultStatus = MergeResultStatus.AncestorCalculated,
                ResultConflicts = ConvertDiffResultToMergeResult(wkInfo, xlinkMergeSource, diffResult, mergeFinder)
            };
        }

        static MergeTreeResult ConvertDiffResultToMergeResult(
            WorkspaceInfo wkInfo,
            MergeSource xlinkMergeSource, 
            DiffResult diffs,
            IMergeFinder mergeFinder)
        {
            MergeTreeResult result = new MergeTreeResult();

            // A missing diff result or diff list yields an empty tree result rather than failing.
            if (diffs == null || diffs.Diffs == null)
                return result;

            foreach(Difference diff in diffs.Diffs)
            {
                switch (diff.Status)
                {
                    case Difference.DiffNodeStatus.Moved:
                        result.MovesToApply.Add((DiffMoved)diff);
                        break;

                    case Difference.DiffNodeStatus.Deleted:
                        // The subtree root itself is never recorded as a delete or add; IsRootDiff
                        // matches only parent id -1 together with path "/".
                        if (IsRootDiff(diff))  
                            break;

                        result.DeletesToApply.Add((DiffChanged)diff);
                        break;

                    // An added writable xlink is both recorded as an add, unless it is the root,
                    // and turned into a writable xlink conflict.
                    case Difference.DiffNodeStatus.Added:
                        if (!IsRootDiff(diff))
                            result.AddsToApply.Add((DiffChanged)diff);

                        if (!IsWritableDifference(diff))
                            break;

                        result.WritableXlinkConflicts.Add(BuildWritableXlinkConflict(
                            wkInfo, xlinkMergeSource, (DiffXlinkChanged)diff, mergeFinder));
                        break;

                    // A Changed entry is sorted three ways: writable xlinks become conflicts,
                    // entries without content change go to protections, and content changes become
                    // modified files with a null second FileConflict argument.
                    case Difference.DiffNodeStatus.Changed:
                        if (IsWritableDifference(diff))
                        {
                            result.WritableXlinkConflicts.Add(BuildWritableXlinkConflict(
                                wkInfo, xlinkMergeSource, (DiffXlinkChanged)diff, mergeFinder));
                        }
                        else if (!diff.IsContentChanged)
                        {
                            result.FSProtectionsToApply.Add((DiffChanged)diff);
                        }
                        else
                            result.FilesModifiedOnSource.Add(new FileConflict((DiffChanged)diff, null));

                        break;
                }
            }

            return result;
        }

        static bool IsRootDiff(Difference diff)
        {
            return diff.ParentItemId == -1 && diff.Path == "/";
        }

        static bool IsWritableDifference(Difference diff)
        {
            // An entry that carries revision info counts as a plain item; only an xlink difference
            // whose Xlink is flagged writable qualifies.
            if (diff.RevInfo != null) 
                return false;

            DiffXlinkChanged xlinkDiff = diff as DiffXlinkChanged;
            if (xlinkDiff == null)
                return false;

            return xlinkDiff.Xlink.Writable;
        }

        static ClientWritableXlinkConflict BuildWritableXlinkConflict(
            WorkspaceInfo wkInfo,
            MergeSource parentSource,
            DiffXlinkChanged diff,
            IMergeFinder mergeFinder)
        {
            ClientWritableXlinkConflict xlinkConflict =
                new ClientWritableXlinkConflict(
                    diff, null);

            MergeSource xlinkMergeSource = new MergeSource();

            xlinkMergeSource.repInfo = XlinkResolver.Get().GetRepositoryInfo(
                diff.Xlink, parentSource.repInfo);

            // A newly added xlink has no base, so its ancestor is 0; otherwise the ancestor is the
            // changeset the base xlink points to.
            xlinkMergeSource.ancestorCsetId =
                (diff.Status == Difference.DiffNodeStatus.Added) ?
                0 : XlinkResolver.Get().GetChangesetId(
                    xlinkMergeSource.repInfo, 
                    diff.BaseXlink);

            xlinkMergeSource.srcCsetId = XlinkResolver.Get().GetChangesetId(
                xlinkMergeSource.repInfo, diff.Xlink);

            // The destination is set equal to the ancestor, and the merge options are inherited
            // from the parent source.
            xlinkMergeSource.dstCsetId = xlinkMergeSource.ancestorCsetId;
            xlinkMergeSource.mergeOptions = parentSource.mergeOptions;

            MergeResult mergeFinderResult = mergeFinder.FindMerge(
                wkInfo, xlinkMergeSource);

            // The nested merge result is attached to the conflict through Resolve before the
            // conflict is returned.
            xlinkConflict.Resolve(xlinkMergeSource, mergeFinderResult);

            return xlinkConflict;
        }
    }
}
