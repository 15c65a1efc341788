/*
 * Checks a chosen restore path against the workspace path. If the check fails, the error is shown
 * in the progress controls and the dialog stays open; otherwise the dialog is closed.
 */
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class GetRestorePathValidation
    {
        public static void Validation(
            string wkPath,
            GetRestorePathData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            string message;

            if (!ValidateRestorePath.Check(wkPath, data.Path, out message))
            {
                progressControls.ShowError(message);
                return;
            }

            dialog.CloseDialog();
        }
    }
}
