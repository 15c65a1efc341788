/*
 * Counts and checks the entries of a merge changes tree by category: directory conflicts, file
 * conflicts, and the changed, added, moved, deleted and protection-changed groups. Each query
 * looks up its category with GetCategory and treats a missing category as empty. When the tree is
 * checkable, an entry is only considered if its checked value is exactly true; otherwise every
 * entry counts. The apply summary is built by three private passes over Changed, Added and
 * Deleted, which all add to one summary passed by ref. The class has no fields, and every method
 * is static.
 */
using Codice.Client.BaseCommands.Merge;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeChangesTreeParser
    {
        /// <summary>
        /// Resolved conflicts are still counted here, unlike in GetUnsolvedDirectoryConflictsCount.
        /// </summary>
        public static int GetDirectoryConflictsCount(MergeChangesTree mergeChangesTree)
        {
            return GetChangesCountForCategory(mergeChangesTree, MergeChangesCategory.Type.DirectoryConflicts);
        }

        public static int GetUnsolvedDirectoryConflictsCount(MergeChangesTree mergeChangesTree)
        {
            MergeChangesCategory category = mergeChangesTree.GetCategory(MergeChangesCategory.Type.DirectoryConflicts);

            if (category == null)
                return 0;

            int count = 0;

            foreach (MergeChangeInfo change in category.GetChanges())
            {
                // In a checkable tree, the != true test skips any entry whose checked value is not
                // true. In a non-checkable tree, every entry goes on to the resolution check.
                if (mergeChangesTree.IsCheckable() && CheckedItems.GetIsCheckedValue(change) != true)
                    continue;

                // Resolution is read from the conflict object itself, whereas file conflicts are
                // looked up in a separate solvedFileConflicts set.
                if (change.DirectoryConflict.IsResolved())
                    continue;

                count++;
            }

            return count;
        }

        public static int GetFileConflictsCount(MergeChangesTree mergeChangesTree)
        {
            return GetChangesCountForCategory(mergeChangesTree, MergeChangesCategory.Type.FileConflicts);
        }

        /// <summary>
        /// File conflict resolution is tracked outside the tree, so the caller must pass the set
        /// that matches this tree.
        /// </summary>
        public static int GetUnsolvedFileConflictsCount(
            MergeChangesTree mergeChangesTree, MergeSolvedFileConflicts solvedFileConflicts)
        {
            MergeChangesCategory category = mergeChangesTree.GetCategory(MergeChangesCategory.Type.FileConflicts);

            if (category == null)
                return 0;

            int count = 0;

            foreach (MergeChangeInfo change in category.GetChanges())
            {
                if (mergeChangesTree.IsCheckable() && CheckedItems.GetIsCheckedValue(change) != true)
                    continue;

                // The key is the mount id plus the destination revision's item id. For example, a
                // conflict on mount 3 with destination item 42 is skipped only if
                // solvedFileConflicts reports (3, 42) as resolved.
                if (solvedFileConflicts.IsResolved(change.GetMount().Id, change.FileConflict.Dst.RevInfo.ItemId))
                    continue;

                count++;
            }

            return count;
        }

        public static bool HasFileConflicts(MergeChangesTree mergeChangesTree)
        {
            return CategoryHasItems(mergeChangesTree, MergeChangesCategory.Type.FileConflicts);
        }

        public static bool HasItemsToMerge(MergeChangesTree mergeChangesTree)
        {
            // The checks short-circuit in order: directory conflicts, then file conflicts, then
            // the automatic-merge categories.
            if (CategoryHasItems(mergeChangesTree, MergeChangesCategory.Type.DirectoryConflicts))
                return true;

            if (HasFileConflicts(mergeChangesTree))
                return true;

            return HasAutomaticMerges(mergeChangesTree);
        }

        public static bool HasDirectoryConflictsCategory(MergeChangesTree mergeChangesTree)
        {
            // Checks only that the category exists, whatever its entries or checked state.
            return mergeChangesTree.GetCategory(MergeChangesCategory.Type.DirectoryConflicts) != null;
        }

        public static MergeViewTexts.ChangesToApplySummary GetChangesToApplySummary(
            MergeChangesTree mergeChangesTree)
        {
            // Starts with default field values; the three passes below then add to it in place.
            MergeViewTexts.ChangesToApplySummary result = new MergeViewTexts.ChangesToApplySummary();

            // Changed and Added both add to FilesToDownload and SizeToDownload, so these totals
            // combine both passes.
            GetChangedSummary(mergeChangesTree, ref result);
            GetAddedSummary(mergeChangesTree, ref result);
            GetDeletedSummary(mergeChangesTree, ref result);

            return result;
        }

        static void GetChangedSummary(
            MergeChangesTree mergeChangesTree,
            ref MergeViewTexts.ChangesToApplySummary summary)
        {
            MergeChangesCategory category = mergeChangesTree.GetCategory(MergeChangesCategory.Type.Changed);

            if (category == null)
                return;

            foreach (MergeChangeInfo change in category.GetChanges())
            {
                if (mergeChangesTree.IsCheckable() && CheckedItems.GetIsCheckedValue(change) != true)
                    continue;

                // Changed entries take their size from the conflict's source revision. An entry
                // without source revision info adds nothing.
                RevisionInfo revision = change.FileConflict.Src.RevInfo;

                if (revision == null)
                    continue;

                // Two checked changed files of 100 and 250 bytes give FilesToModify 2 and
                // SizeToModify 350. The same amounts are added to the download totals.
                summary.FilesToModify += 1;
                summary.SizeToModify += revision.Size;
                summary.FilesToDownload += 1;
                summary.SizeToDownload += revision.Size;
            }
        }

        static void GetAddedSummary(
            MergeChangesTree mergeChangesTree,
            ref MergeViewTexts.ChangesToApplySummary summary)
        {
            MergeChangesCategory category = mergeChangesTree.GetCategory(MergeChangesCategory.Type.Added);

            if (category == null)
                return;

            foreach (MergeChangeInfo change in category.GetChanges())
            {
                if (mergeChangesTree.IsCheckable() && CheckedItems.GetIsCheckedValue(change) != true)
                    continue;

                RevisionInfo revision = change.GetRevision();

                // Directory revisions are skipped, so only files are counted and sized.
                if (revision == null || revision.Type == EnumRevisionType.enDirectory)
                    continue;

                summary.FilesToAdd += 1;
                summary.SizeToAdd += revision.Size;
                summary.FilesToDownload += 1;
                summary.SizeToDownload += revision.Size;
            }
        }

        static void GetDeletedSummary(
            MergeChangesTree mergeChangesTree,
            ref MergeViewTexts.ChangesToApplySummary summary)
        {
            MergeChangesCategory category = mergeChangesTree.GetCategory(MergeChangesCategory.Type.Deleted);

            if (category == null)
                return;

            foreach (MergeChangeInfo change in category.GetChanges())
            {
                if (mergeChangesTree.IsCheckable() && CheckedItems.GetIsCheckedValue(change) != true)
                    continue;

                RevisionInfo revision = change.GetRevision();

                if (revision == null || revision.Type == EnumRevisionType.enDirectory)
                    continue;

                // Deletions add nothing to the download totals.
                summary.FilesToDelete += 1;
                summary.SizeToDelete += revision.Size;
            }
        }

        static int GetChangesCountForCategory(
            MergeChangesTree mergeChangesTree,
            MergeChangesCategory.Type type)
        {
            MergeChangesCategory category = mergeChangesTree.GetCategory(type);

            if (category == null)
                return 0;

            // Without checkboxes, the category's child count is used directly and the entries are
            // not iterated.
            if (!mergeChangesTree.IsCheckable())
                return category.GetChildrenCount();

            int count = 0;
            foreach (MergeChangeInfo change in category.GetChanges())
            {
                if (CheckedItems.GetIsCheckedValue(change) != true)
                    continue;

                count++;
            }
            return count;
        }

        static bool HasAutomaticMerges(MergeChangesTree mergeChangesTree)
        {
            // Moved and FsProtectionChanged make a merge possible here, although
            // GetChangesToApplySummary does not total them.
            return CategoryHasItems(mergeChangesTree, MergeChangesCategory.Type.Changed)
                || CategoryHasItems(mergeChangesTree, MergeChangesCategory.Type.Added)
                || CategoryHasItems(mergeChangesTree, MergeChangesCategory.Type.Moved)
                || CategoryHasItems(mergeChangesTree, MergeChangesCategory.Type.Deleted)
                || CategoryHasItems(mergeChangesTree, MergeChangesCategory.Type.FsProtectionChanged);
        }

        static bool CategoryHasItems(
            MergeChangesTree mergeChangesTree, MergeChangesCategory.Type type)
        {
            MergeChangesCategory category = mergeChangesTree.GetCategory(type);

            if (category == null)
                return false;

            // A non-checkable tree only needs a non-zero child count. A checkable tree returns
            // true at the first entry whose checked value is true.
            if (!mergeChangesTree.IsCheckable())
                return category.GetChildrenCount() > 0;

            foreach (MergeChangeInfo change in category.GetChanges())
            {
                if (CheckedItems.GetIsCheckedValue(change) != true)
                    continue;

                return true;
            }

            return false;
        }
    }
}
