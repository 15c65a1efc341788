/*
 * Returns the workspace path unchanged when the relative path is null or empty, and otherwise
 * joins the two through the workspace path helper.
 */
using Codice.Client.Common;
using WkPath = Codice.Client.Common.WorkspacePath;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class FullPath
    {
        public static string Get(string wkPath, string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
                return wkPath;

            return Codice.Client.Common.WorkspacePath.ConcatWorkspacePath(
                wkPath, relativePath);
        }
    }
}
