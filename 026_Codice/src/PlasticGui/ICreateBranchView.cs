/*
 * Reads the branch name, the comments and the task-to-open data entered in a create-branch view.
 */
using PlasticGui.WorkspaceWindow.IssueTrackers;

namespace PlasticGui
{
    public interface ICreateBranchView
    {
        string GetBranchName();
        string GetComments();

        TaskToMarkAsOpenData GetTaskToMarkAsOpenData();
    }
}
