/*
 * Turns a SelectedMergeChangesGroupInfo into a set of menu operation flags. An empty selection, or
 * a mixed one where every group flag is cleared, gets None. Directory conflicts are tested first,
 * then file conflicts, then changes to apply. A directory-conflict selection offers at most a
 * source-destination diff. File conflicts offer resolution operations, plus three diffs for a
 * single non-xlink. A single Changed row offers a diff with the ancestor.
 */
namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class UpdateMergeMenu
    {
        public static MergeMenuOperations GetAvailableMenuOperations(SelectedMergeChangesGroupInfo info)
        {
            if (info.SelectedItemsCount == 0)
                return MergeMenuOperations.None;

            if (!info.IsDirectoryConflictsSelection &&
                !info.IsFileConflictsSelection &&
                !info.IsChangesToApplySelection)
                return MergeMenuOperations.None;

            if (info.IsDirectoryConflictsSelection)
                return GetOperationsForDirectoryConflicts(info);

            if (info.IsFileConflictsSelection)
                return GetOperationsForFileConflicts(info);

            return GetOperationsForAutomaticMerges(info);
        }

        /// <summary>
        /// Only a single directory conflict gets operations, and only the source-destination diff
        /// when it applies.
        /// </summary>
        static MergeMenuOperations GetOperationsForDirectoryConflicts(
            SelectedMergeChangesGroupInfo info)
        {
            if (info.SelectedItemsCount != 1)
                return MergeMenuOperations.None;

            MergeMenuOperations result = MergeMenuOperations.None;

            if (info.IsDiffSourceWithDestinationApplicable)
                result |= MergeMenuOperations.DiffSourceWithDestination;

            return result;
        }

        /// <summary>
        /// Any number of file conflicts get the three merge resolutions. Diffs are added only for a
        /// single non-xlink conflict. For example, two conflicts give three operations, and one
        /// non-xlink conflict gives six.
        /// </summary>
        static MergeMenuOperations GetOperationsForFileConflicts(
            SelectedMergeChangesGroupInfo info)
        {
            if (info.SelectedItemsCount == 0)
                return MergeMenuOperations.None;

            MergeMenuOperations result =
                MergeMenuOperations.MergeContributors |
                MergeMenuOperations.MergeKeepingSourceChanges |
                MergeMenuOperations.MergeKeepingWorkspaceChanges;

            if (info.SelectedItemsCount > 1 || info.IsXlink)
                return result;

            result |= MergeMenuOperations.DiffSourceWithDestination |
                MergeMenuOperations.DiffSourceWithBase |
                MergeMenuOperations.DiffSourceWithAncestor;

            return result;
        }

        /// <summary>
        /// Only a single row of category Changed gets an operation, the diff with the ancestor.
        /// Other categories of change get None.
        /// </summary>
        static MergeMenuOperations GetOperationsForAutomaticMerges(
            SelectedMergeChangesGroupInfo info)
        {
            if (info.SelectedItemsCount != 1)
                return MergeMenuOperations.None;

            if (!info.IsChanged)
                return MergeMenuOperations.None;

            return MergeMenuOperations.DiffSourceWithAncestor;
        }
    }
}
