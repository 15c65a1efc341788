/*
 * Checks a proposed workspace name, then checks on a modal background waiter whether a workspace
 * with that name already exists. The dialog closes only when every check passes; otherwise the
 * first error is shown.
 */
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public class WorkspaceRenameValidation
    {
        public static void AsyncValidation(
            WorkspaceRenameData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            // Keeping the same name is rejected before any other check.
            if (data.NewName == data.WkInfo.Name)
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ProvideDifferentWorkspaceName));
                return;
            }

            string errorMessage;
            if (!InputValidator.IsValidWorkspaceName(data.NewName, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.Validating));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate 
                {
                    // errorMessage is set on the waiter thread and read by the completion
                    // delegate; a non-empty value is shown and keeps the dialog open.
                    InputValidator.CheckWorkspaceExists(data.NewName, null, out errorMessage);
                },
                /*afterOperationDelegate*/ delegate 
                {
                    progressControls.HideProgress();

                    // An exception is shown instead of the message and also leaves the dialog
                    // open.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        progressControls.ShowError(errorMessage);
                        return;
                    }

                    dialog.CloseDialog();
                });
        }
    }
}
