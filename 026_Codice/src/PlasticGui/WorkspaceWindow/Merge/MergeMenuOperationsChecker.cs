/*
 * Reduces the selected merge-view rows to one SelectedMergeChangesGroupInfo, which UpdateMergeMenu
 * turns into menu operations. Every flag starts true and is cleared as soon as one row contradicts
 * it, so a flag survives only when every row satisfies it. A row's category decides which group
 * flags it clears. Directory conflicts also choose the diff menu caption through the nested
 * helper.
 */
using System.Collections.Generic;

using Codice.CM.Common.Merge;

using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticGui.WorkspaceWindow.Merge
{
    /// <summary>
    /// Each Is*Selection flag is true only when every selected row belongs to that category.
    /// SelectedConflict is the first row, or null for an empty selection.
    /// </summary>
    public class SelectedMergeChangesGroupInfo
    {
        public int SelectedItemsCount;
        public MergeChangeInfo SelectedConflict;
        public bool IsDirectoryConflictsSelection;
        public bool IsFileConflictsSelection;
        public bool IsChangesToApplySelection;
        public bool IsXlink;
        public bool IsChanged;
        public string DiffSourceWithDestinationMenuItemText;
        public bool IsDiffSourceWithDestinationApplicable;
    }

    public static class GetSelectedMergeChangesGroupInfo
    {
        public static SelectedMergeChangesGroupInfo For(List<MergeChangeInfo> mergeChanges, bool isIncomingMerge)
        {
            // An empty selection turns everything off and leaves SelectedConflict null. The menu
            // text still gets the generic caption for the merge direction.
            if (mergeChanges.Count == 0)
                return new SelectedMergeChangesGroupInfo
                {
                    SelectedItemsCount = 0,
                    IsDirectoryConflictsSelection = false,
                    IsFileConflictsSelection = false,
                    IsChangesToApplySelection = false,
                    IsDiffSourceWithDestinationApplicable = false,
                    IsXlink = false,
                    IsChanged = false,
                    DiffSourceWithDestinationMenuItemText = MergeViewTexts.GetDiffSourceWithDestinationMenuItemText(isIncomingMerge)
                };

            // SelectedItemsCount starts at zero and is incremented in the loop, so it ends equal
            // to mergeChanges.Count.
            SelectedMergeChangesGroupInfo result = new SelectedMergeChangesGroupInfo
            {
                SelectedItemsCount = 0,
                IsDirectoryConflictsSelection = true,
                IsFileConflictsSelection = true,
                IsChangesToApplySelection = true,
                IsDiffSourceWithDestinationApplicable = true,
                IsXlink = true,
                IsChanged = true,
                DiffSourceWithDestinationMenuItemText = MergeViewTexts.GetDiffSourceWithDestinationMenuItemText(isIncomingMerge),
                SelectedConflict = mergeChanges[0]
            };

            foreach (MergeChangeInfo mergeChange in mergeChanges)
            {
                result.SelectedItemsCount++;
                if (!mergeChange.IsXLink())
                    result.IsXlink = false;
                // This uses the directory-conflict test for every row. Rows without a directory
                // conflict therefore clear the flag, but UpdateMergeMenu reads it only for
                // directory-conflict selections.
                if (!DirectoryConflictDiff.IsDiffSourceWithDestinationApplicable(mergeChange))
                    result.IsDiffSourceWithDestinationApplicable = false;

                // The caption is overwritten by each directory conflict, so the last one in the
                // list wins. For a mixed selection [directory conflict, file conflict], the first
                // row clears the file, changes and changed flags and the second clears the
                // directory flag. The menu then gets None.
                if (mergeChange.CategoryType == MergeChangesCategory.Type.DirectoryConflicts)
                {
                    result.IsFileConflictsSelection = false;
                    result.IsChangesToApplySelection = false;
                    result.IsChanged = false;
                    result.DiffSourceWithDestinationMenuItemText =
                        DirectoryConflictDiff.GetDiffSourceWithDestinationMenuItemText(mergeChange, isIncomingMerge);
                    continue;
                }

                if (mergeChange.CategoryType == MergeChangesCategory.Type.FileConflicts)
                {
                    result.IsDirectoryConflictsSelection = false;
                    result.IsChangesToApplySelection = false;
                    result.IsChanged = false;
                    continue;
                }

                // Any other category counts as a change to apply. IsChanged survives only if every
                // such row is of category Changed.
                result.IsDirectoryConflictsSelection = false;
                result.IsFileConflictsSelection = false;

                if (mergeChange.CategoryType != MergeChangesCategory.Type.Changed)
                    result.IsChanged = false;
            }

            return result;
        }

        static class DirectoryConflictDiff
        {
            /// <summary>
            /// Applies only to evil-twin and add-move conflicts in which neither side is a
            /// directory. A row without a directory conflict gives false.
            /// </summary>
            internal static bool IsDiffSourceWithDestinationApplicable(MergeChangeInfo mergeChange)
            {
                if (mergeChange.DirectoryConflict == null)
                    return false;

                if (mergeChange.DirectoryConflict.SrcDiff.IsDirectory ||
                    mergeChange.DirectoryConflict.DstDiff.IsDirectory)
                    return false;

                if (mergeChange.DirectoryConflict is EvilTwinConflict)
                    return true;

                if (mergeChange.DirectoryConflict is AddMoveConflict)
                    return true;

                return false;
            }

            /// <summary>
            /// Picks a caption for the conflict subtype. IsMovedEvilTwin, IsAddMove and
            /// IsMoveDelete choose between the two orientations of the same subtype. A null or
            /// other conflict fails every "is" test and falls back to the generic caption for the
            /// merge direction.
            /// </summary>
            internal static string GetDiffSourceWithDestinationMenuItemText(
                MergeChangeInfo mergeChange, bool isIncomingMerge)
            {
                if (mergeChange.DirectoryConflict is EvilTwinConflict)
                {
                    if (((EvilTwinConflict)mergeChange.DirectoryConflict).IsMovedEvilTwin)
                        return PlasticLocalization.GetString(PlasticLocalization.Name.DiffSourceWithDestinationMoveEvilTwin);

                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffSourceWithDestinationEvilTwin);
                }

                if (mergeChange.DirectoryConflict is AddMoveConflict)
                {
                    if (((AddMoveConflict)mergeChange.DirectoryConflict).IsAddMove)
                        return PlasticLocalization.GetString(PlasticLocalization.Name.DiffSourceWithDestinationAddMove);

                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffSourceWithDestinationMoveAdd);
                }

                if (mergeChange.DirectoryConflict is CycleMoveConflict)
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffSourceWithDestinationCycleMove);

                if (mergeChange.DirectoryConflict is MoveDeleteConflict)
                {
                    if (((MoveDeleteConflict)mergeChange.DirectoryConflict).IsMoveDelete)
                        return PlasticLocalization.GetString(PlasticLocalization.Name.DiffSourceWithDestinationMoveDelete);

                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffSourceWithDestinationDeleteMove);
                }

                return MergeViewTexts.GetDiffSourceWithDestinationMenuItemText(isIncomingMerge);
            }
        }
    }
}
