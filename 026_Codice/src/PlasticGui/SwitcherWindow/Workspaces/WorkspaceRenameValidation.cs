/*
 * Validates a workspace rename before closing its dialog. The new name must differ from the
 * current one and be valid. A modal thread waiter then checks that no workspace already uses it,
 * and only then is the dialog closed.
 */
using Codice.Client.Common.Threading;

namespace PlasticGui.SwitcherWindow.Workspaces
{
    public class WorkspaceRenameValidation
    {
        public static void AsyncValidation(
            WorkspaceRenameData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            // The comparison is exact and case-sensitive, so a change in letter case alone passes
            // this check.
            if (data.NewName == data.WkInfo.Name)
            {
                progressControls.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ProvideDifferentWorkspaceName));
                return;
            }

            string errorMessage;

            if (!InputValidator.IsValidWorkspaceName(data.NewName, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.Validating));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
            /*threadOperationDelegate*/ delegate
            {
                // Only the name is checked here, with null passed for the path, and the out
                // argument replaces errorMessage.
                InputValidator.CheckWorkspaceExists(
                    data.NewName, null, out errorMessage);
            },
            /*afterOperationDelegate*/ delegate
            {
                progressControls.HideProgress();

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
