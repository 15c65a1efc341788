/*
 * Carries the workspace to rename and its new name; Result starts false, and the rename proceeds
 * only once a caller sets it true.
 */
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public struct WorkspaceRenameData
    {
        public bool Result;

        internal WorkspaceInfo WkInfo;
        internal string NewName;

        public WorkspaceRenameData(WorkspaceInfo wkInfo, string newName)
        {
            Result = false;
            WkInfo = wkInfo;
            NewName = newName;
        }
    }
}
