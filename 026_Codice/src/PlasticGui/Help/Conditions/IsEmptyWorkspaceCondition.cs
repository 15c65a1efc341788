/*
 * Delegates to WorkspaceContentChecker.IsEmpty for the workspace path and returns its answer
 * unchanged.
 */
using PlasticGui;

namespace PlasticGui.Help.Conditions
{
    public static class IsEmptyWorkspaceCondition
    {
        public static bool Evaluate(string workspacePath)
        {
            return WorkspaceContentChecker.IsEmpty(workspacePath);
        }
    }
}
