/*
 * Reduces a list of selected incoming merge changes into one SelectedIncomingChangesGroupInfo that
 * the menu logic reads. For a non-empty list every flag starts true, and the loop clears a flag as
 * soon as one item contradicts it, so a flag survives only when all selected items agree. The
 * selection-kind flags come from each item's CategoryType. The nested DirectoryConflictDiff helper
 * decides, per item, whether the two directory-conflict diffs apply.
 */
using System.Collections.Generic;

using Codice.CM.Common.Merge;

using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui.WorkspaceWindow.IncomingChanges
{
    public static class GetSelectedIncomingChangesGroupInfo
    {
        public static SelectedIncomingChangesGroupInfo For(List<MergeChangeInfo> incomingChanges)
        {
            // An empty selection gets every flag false; without this branch, the all-true start
            // below would describe an empty list as, for example, an xlink-only selection.
            if (incomingChanges.Count == 0)
            {
                return new SelectedIncomingChangesGroupInfo()
                {
                    SelectedItemsCount = 0,
                    IsDirectoryConflictsSelection = false,
                    IsFileConflictsSelection = false,
                    IsChangesToApplySelection = false,
                    IsXlink = false,
                    IsChanged = false,
                    DirectoryConflictDiffInfo = new SelectedIncomingChangesGroupInfo.DirectoryConflictDiff()
                    {
                        IsYoursWithIncomingApplicable = false,
                        IsIncomingChangesApplicable = false
                    }
                };
            }

            // Starting true and only ever clearing makes each flag a logical AND over all the
            // items.
            SelectedIncomingChangesGroupInfo result = new SelectedIncomingChangesGroupInfo()
            {
                SelectedItemsCount = 0,
                IsDirectoryConflictsSelection = true,
                IsFileConflictsSelection = true,
                IsChangesToApplySelection = true,
                IsXlink = true,
                IsChanged = true,
                DirectoryConflictDiffInfo = new SelectedIncomingChangesGroupInfo.DirectoryConflictDiff()
                {
                    IsYoursWithIncomingApplicable = true,
                    IsIncomingChangesApplicable = true
                }
            };

            foreach (MergeChangeInfo incomingChange in incomingChanges)
            {
                // Every item is counted, including those the category branches below leave early
                // with continue.
                result.SelectedItemsCount++;

                if (!incomingChange.IsXLink())
                    result.IsXlink = false;

                // Both diff checks run before the category branches, so items that hit continue
                // still clear them.
                if (!DirectoryConflictDiff.IsYoursWithIncomingApplicable(incomingChange))
                    result.DirectoryConflictDiffInfo.IsYoursWithIncomingApplicable = false;

                if (!DirectoryConflictDiff.IsIncomingChangesApplicable(incomingChange))
                    result.DirectoryConflictDiffInfo.IsIncomingChangesApplicable = false;

                // A directory conflict rules out the other selection kinds. Example: with one
                // directory conflict and one file conflict, the first item clears
                // IsFileConflictsSelection and the second clears IsDirectoryConflictsSelection,
                // leaving a mixed selection with no kind set.
                if (incomingChange.CategoryType == MergeChangesCategory.Type.DirectoryConflicts)
                {
                    result.IsFileConflictsSelection = false;
                    result.IsChangesToApplySelection = false;
                    result.IsChanged = false;

                    continue;
                }

                if (incomingChange.CategoryType == MergeChangesCategory.Type.FileConflicts)
                {
                    result.IsDirectoryConflictsSelection = false;
                    result.IsChangesToApplySelection = false;
                    result.IsChanged = false;

                    continue;
                }

                // Any item outside both conflict categories clears both conflict flags, so only
                // IsChangesToApplySelection can remain.
                result.IsDirectoryConflictsSelection = false;
                result.IsFileConflictsSelection = false;

                // IsChanged stays true only when every item is in the Changed category.
                if (incomingChange.CategoryType != MergeChangesCategory.Type.Changed)
                    result.IsChanged = false;
            }

            return result;
        }

        static class DirectoryConflictDiff
        {
            /// <summary>
            /// True only for an EvilTwinConflict or AddMoveConflict where neither the source nor
            /// the destination diff is a directory; an item with no directory conflict gives false.
            /// </summary>
            internal static bool IsYoursWithIncomingApplicable(
                MergeChangeInfo incomingChange)
            {
                if (incomingChange.DirectoryConflict == null)
                    return false;

                if (incomingChange.DirectoryConflict.SrcDiff.IsDirectory
                    || incomingChange.DirectoryConflict.DstDiff.IsDirectory)
                    return false;

                if (incomingChange.DirectoryConflict is EvilTwinConflict)
                    return true;

                if (incomingChange.DirectoryConflict is AddMoveConflict)
                    return true;

                return false;
            }

            /// <summary>
            /// True only for a ChangeDeleteConflict whose IsChangeDelete is set, again with neither
            /// side being a directory.
            /// </summary>
            internal static bool IsIncomingChangesApplicable(
                MergeChangeInfo incomingChange)
            {
                if (incomingChange.DirectoryConflict == null)
                    return false;

                if (incomingChange.DirectoryConflict.SrcDiff.IsDirectory
                    || incomingChange.DirectoryConflict.DstDiff.IsDirectory)
                    return false;

                if (!(incomingChange.DirectoryConflict is ChangeDeleteConflict))
                    return false;

                ChangeDeleteConflict changeDeleteConflict =
                    (ChangeDeleteConflict)incomingChange.DirectoryConflict;

                return changeDeleteConflict.IsChangeDelete;
            }
        }
    }
}
