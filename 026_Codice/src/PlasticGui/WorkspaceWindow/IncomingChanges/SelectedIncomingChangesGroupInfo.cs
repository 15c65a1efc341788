/*
 * Plain data summary of a selection of incoming changes, filled by
 * GetSelectedIncomingChangesGroupInfo.For. There, each bool holds only when all selected items
 * satisfy it, and the nested class carries the two directory-conflict diff flags.
 */
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui.WorkspaceWindow.IncomingChanges
{
    public class SelectedIncomingChangesGroupInfo
    {
        public int SelectedItemsCount;
        public bool IsDirectoryConflictsSelection;
        public bool IsFileConflictsSelection;
        public bool IsChangesToApplySelection;
        public bool IsXlink;
        public bool IsChanged;
        public DirectoryConflictDiff DirectoryConflictDiffInfo;

        public class DirectoryConflictDiff
        {
            public bool IsYoursWithIncomingApplicable;
            public bool IsIncomingChangesApplicable;
        }
    }
}
