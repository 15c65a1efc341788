/*
 * Gives the last path segment of a branch name, for example "task1" for "/main/task1", or the
 * whole name when it has no slash.
 */
namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public class BranchRenameUserInfo
    {
        public static string GetShortBranchName(string branchName)
        {
            int branchNameLastIndex = branchName.LastIndexOf('/');
            if (branchNameLastIndex == -1)
                return branchName;
            return branchName.Substring(branchNameLastIndex + 1);
        }
    }
}
