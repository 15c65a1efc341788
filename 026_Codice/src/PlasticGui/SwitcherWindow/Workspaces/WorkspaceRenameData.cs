/*
 * Holds the workspace to rename and its new name, both visible only within the assembly, plus a
 * public Result flag that starts false.
 */
using Codice.CM.Common;

namespace PlasticGui.SwitcherWindow.Workspaces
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
