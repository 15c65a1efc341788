/*
 * Sorts client diffs into a DiffViewDifferencesSet for code review, attaching merge information
 * where a diff has related merges. For each diff, merges whose source branch the resolver cannot
 * return are first removed from the diff's own merge list. Diffs with merges, when merge tracking
 * is on, go through status-specific handlers that may mark entries as merge type or split a copied
 * item into two entries. All other diffs are added by plain status. CalculateReplaceMoved runs
 * once, after every diff is in the set.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Commands;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using static Codice.CM.Common.Merge.Difference;

using Codice.CM.Client.Differences;

namespace PlasticGui.Diff
{
    public static class RevisionInfoCodeReviewAdapter
    {
        public static DiffViewDifferencesSet CalculateCodeReviewEntries(
            WorkspaceInfo wkInfo,
            List<ClientDiff> diffs,
            BranchResolver brResolver,
            bool skipMergeTracking)
        {
            DiffViewDifferencesSet diffSet =
                new DiffViewDifferencesSet(wkInfo, brResolver);

            foreach (ClientDiff diffNode in diffs)
            {
                // Filtering runs even when skipMergeTracking is true, so the caller's
                // ItemMerge.Merges lists are trimmed in place either way.
                if (diffNode.HasRelatedMerges())
                {
                    FilterRevisionMerges(diffNode.Mount.RepSpec,
                        diffNode.ItemMerge.Merges, brResolver);
                }

                // HasRelatedMerges is asked again after filtering, and merge handling is used only
                // when tracking is not skipped.
                if (diffNode.HasRelatedMerges() && !skipMergeTracking)
                    AddMergedDiff(diffNode, diffSet, brResolver);
                else
                    AddDiff(diffNode, diffSet);
            }

            diffSet.CalculateReplaceMoved();

            return diffSet;
        }

        static void AddDiff(
            ClientDiff diffNode,
            DiffViewDifferencesSet diffSet)
        {
            DiffViewEntry codeReviewEntry =
                diffSet.CreateCodeReviewEntryFromDiff(
                    diffNode.Mount,
                    diffNode.Diff);

            // Only Changed, Added, Deleted and Moved are handled; any other status adds nothing.
            switch (diffNode.Diff.Status)
            {
                case DiffNodeStatus.Changed:
                    diffSet.AddChanged(codeReviewEntry);
                    break;
                case DiffNodeStatus.Added:
                    diffSet.AddAdded(codeReviewEntry);
                    break;
                case DiffNodeStatus.Deleted:
                    diffSet.AddDeleted(codeReviewEntry);
                    break;
                case DiffNodeStatus.Moved:
                    diffSet.AddMoved(codeReviewEntry);
                    break;
            }
        }

        static void AddMergedDiff(
            ClientDiff diffNode,
            DiffViewDifferencesSet diffSet, 
            BranchResolver brResolver)
        {
            switch (diffNode.Diff.Status)
            {
                case DiffNodeStatus.Added:
                    AddAddedWithMerges(diffNode, diffSet, brResolver);
                    break;
                case DiffNodeStatus.Changed:
                    AddChangedWithMerges(diffNode, diffSet, brResolver);
                    break;
                case DiffNodeStatus.Deleted:
                    AddDeletedWithMerges(diffNode, diffSet, brResolver);
                    break;
                // A moved diff that has merges is not added to the set by this path.
                case DiffNodeStatus.Moved:
                    break;
            }
        }

        static void AddDeletedWithMerges(
            ClientDiff diffNode,
            DiffViewDifferencesSet diffSet, 
            BranchResolver brResolver)
        {
            // The deleted entry is not added through AddDeleted; it appears in the set only
            // through the merge entries attached to it.
            DiffViewEntry codeReviewEntry =
                diffSet.CreateCodeReviewEntryFromDiff(
                diffNode.Mount, diffNode.Diff);

            AddRevisionMerges(diffNode.ItemMerge.Merges,
                codeReviewEntry, diffSet, brResolver);
        }

        static void AddAddedWithMerges(
            ClientDiff diffNode,
            DiffViewDifferencesSet diffSet,
            BranchResolver brResolver)
        {
            // A non-copied added item is added plainly and its merges are not attached.
            if (!diffNode.ItemMerge.IsCopied)
            {
                DiffViewEntry codeReviewEntry =
                    diffSet.CreateCodeReviewEntryFromDiff(
                        diffNode.Mount,
                        diffNode.Diff);

                diffSet.AddAdded(codeReviewEntry);
                return;
            }

            // Copied but unchanged on the branch: only the merge entries are recorded, with no
            // AddAdded call.
            if (!diffNode.ItemMerge.IsModifiedOnBranch)
            {
                DiffViewEntry codeReviewEntry =
                    diffSet.CreateCodeReviewEntryFromDiff(
                        diffNode.Mount,
                        diffNode.Diff);

                AddRevisionMerges(
                    diffNode.ItemMerge.Merges,
                    codeReviewEntry,
                    diffSet,
                    brResolver);
                return;
            }

            // Copied and then modified on the branch is shown as two entries: the copy itself and
            // the change made after it.
            SplitAndAddAsCopiedPlusChangedDifferences(
                diffNode, diffSet, brResolver);
        }

        static void AddChangedWithMerges(
            ClientDiff diffNode,
            DiffViewDifferencesSet diffSet, 
            BranchResolver brResolver)
        {
            DiffViewEntry codeReviewEntry =
                diffSet.CreateCodeReviewEntryFromDiff(
                    diffNode.Mount, diffNode.Diff);

            // A merged item is added with AddMerged and its right side marked as merge type, then
            // its merges are attached; the return skips the checks below.
            if (diffNode.ItemMerge.IsMerged)
            {
                codeReviewEntry.Right.SetAsMergeType();
                diffSet.AddMerged(codeReviewEntry);
                AddRevisionMerges(
                    diffNode.ItemMerge.Merges,
                    codeReviewEntry,
                    diffSet,
                    brResolver);
                return;
            }

            // A change made on the branch is added as changed with a merge-type right side; if
            // not, the entry is recorded only through its merges below.
            if (diffNode.ItemMerge.IsModifiedOnBranch)
            {
                codeReviewEntry.Right.SetAsMergeType();
                diffSet.AddChanged(codeReviewEntry);
            }

            AddRevisionMerges(
                diffNode.ItemMerge.Merges,
                codeReviewEntry,
                diffSet,
                brResolver);
        }

        static void SplitAndAddAsCopiedPlusChangedDifferences(
            ClientDiff diffNode,
            DiffViewDifferencesSet diffSet, 
            BranchResolver brResolver)
        {
            DiffViewEntry codeReviewEntryCopied =
                CreateCopiedEntry(diffNode.ItemMerge.CopiedRevision,
                    diffNode, diffSet);

            DiffViewEntry codeReviewEntryDiff =
                CreateChangeFromCopiedEntry(diffNode.ItemMerge.CopiedRevision,
                    diffNode, diffSet);

            // Only the change entry is added directly and possibly marked as merge type; the
            // copied entry reaches the set only through Copied merges.
            if (diffNode.ItemMerge.IsReplaced ||
                diffNode.ItemMerge.IsMerged)
                codeReviewEntryDiff.Right.SetAsMergeType();

            diffSet.AddChanged(codeReviewEntryDiff);

            // Copied merges attach to the copied entry and every other merge type attaches to the
            // change entry.
            foreach (RevisionMerge merge in diffNode.ItemMerge.Merges)
            {
                if (merge.Type == MergeChangeType.Copied)
                {
                    AddRevisionMerge(merge, codeReviewEntryCopied,
                        diffSet, brResolver);
                    continue;
                }

                AddRevisionMerge(merge, codeReviewEntryDiff,
                    diffSet, brResolver);
            }
        }

        static void AddRevisionMerges(
            List<RevisionMerge> revisionMerges,
            DiffViewEntry entry,
            DiffViewDifferencesSet diffSet,
            BranchResolver brResolver)
        {
            foreach (RevisionMerge revisionMerge in revisionMerges)
            {
                AddRevisionMerge(revisionMerge, entry, diffSet, brResolver);
            }
        }

        static void AddRevisionMerge(
            RevisionMerge revisionMerge,
            DiffViewEntry entry,
            DiffViewDifferencesSet diffSet, 
            BranchResolver brResolver)
        {
            // Each merge link's SourceObject must be a ChangesetInfo, or this cast throws
            // InvalidCastException; its BranchId gives the branch name shown with the merge.
            string branchName = brResolver.GetBranchInfo(entry.RepSpec,
                ((ChangesetInfo)revisionMerge.Link.SourceObject).BranchId).Name;

            // A merge whose branch name is empty is skipped without adding anything.
            if (string.IsNullOrEmpty(branchName))
                return;

            switch (revisionMerge.Type)
            {
                // Copied and Added merges both end up as AddMergeAdded.
                case MergeChangeType.Copied:
                    diffSet.AddMergeAdded(revisionMerge.Link, entry, branchName);
                    return;
                case MergeChangeType.Replaced:
                    diffSet.AddMergeChanged(revisionMerge.Link, entry, branchName);
                    return;
                case MergeChangeType.Merged:
                    diffSet.AddMerged(revisionMerge.Link, entry, branchName);
                    return;
                case MergeChangeType.Moved:
                    diffSet.AddMergeMoved(revisionMerge.Link, entry, branchName);
                    return;
                case MergeChangeType.Deleted:
                    diffSet.AddMergeDeleted(revisionMerge.Link, entry, branchName);
                    return;
                case MergeChangeType.Added:
                    diffSet.AddMergeAdded(revisionMerge.Link, entry, branchName);
                    return;
            }
        }

        static DiffViewEntry CreateCopiedEntry(RevisionInfo copiedRev,
            ClientDiff diffNode, DiffViewDifferencesSet diffSet)
        {
            // Builds a synthetic Added diff at the copied revision, reusing the original path,
            // parent item and protection.
            DiffChanged copiedDiff = new DiffChanged(
                copiedRev, diffNode.Diff.ItemFSProtection,
                diffNode.Diff.Path, diffNode.Diff.ParentItemId,
                DiffNodeStatus.Added);

            return diffSet.CreateCodeReviewEntryFromDiff(
                diffNode.Mount, copiedDiff);
        }

        static DiffViewEntry CreateChangeFromCopiedEntry(RevisionInfo copiedRev,
            ClientDiff diffNode, DiffViewDifferencesSet diffSet)
        {
            // Builds a synthetic Changed diff that pairs the current revision with the copied
            // revision, using the same protection on both sides, so it shows only the edits made
            // after the copy.
            DiffChanged changedDiff = new DiffChanged(
                diffNode.Diff.RevInfo, diffNode.Diff.ItemFSProtection,
                diffNode.Diff.Path, diffNode.Diff.ParentItemId,
                DiffNodeStatus.Changed,
                copiedRev, diffNode.Diff.ItemFSProtection);

            return diffSet.CreateCodeReviewEntryFromDiff(
                diffNode.Mount, changedDiff);
        }

        static void FilterRevisionMerges(
            RepositorySpec repSpec,
            List<RevisionMerge> revMerges,
            BranchResolver resolver)
        {
            if (revMerges == null || revMerges.Count == 0)
                return;

            // The loop walks backwards so that RemoveAt never shifts an index not yet visited;
            // with three merges, removing index 1 leaves index 0 where it was.
            for (int i = revMerges.Count - 1; i >= 0; i--)
            {
                BranchInfo branchInfo = resolver.GetBranchInfoWithPermissionProtection(
                    repSpec, ((ChangesetInfo)revMerges[i].Link.SourceObject).BranchId);

                // A null result from the permission-protected lookup drops the merge; any returned
                // branch keeps it.
                if (branchInfo != null)
                    continue;

                revMerges.RemoveAt(i);
            }
        }
    }
}
