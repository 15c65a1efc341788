/*
 * Validates workspace creation input before closing its dialog. The repository spec, name and path
 * are checked synchronously in that order, stopping at the first error. A modal thread waiter then
 * checks whether the workspace exists. Only when every check passes is the last used repository
 * preference updated and the dialog closed.
 */
using Codice.Client.Common.Threading;

namespace PlasticGui.SwitcherWindow.Workspaces
{
    public class WorkspaceCreationValidation
    {
        public static void AsyncValidation(
            WorkspaceCreationData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            string errorMessage;

            if (!InputValidator.IsValidRepSpec(data.Repository, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            if (!InputValidator.IsValidWorkspaceName(data.WkName, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            if (!InputValidator.IsValidWorkspacePath(
                    data.WkPath, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.Validating));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
            /*threadOperationDelegate*/ delegate
            {
                // The out argument overwrites errorMessage, so the after-operation delegate sees
                // only this check's message.
                InputValidator.CheckWorkspaceExists(
                    data.WkName, data.WkPath, out errorMessage);
            },
            /*afterOperationDelegate*/ delegate
            {
                progressControls.HideProgress();

                // On an exception or an error message the dialog stays open and the preference is
                // left untouched.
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

                UpdateLastUsedRepositoryPreference(data.Repository);
                dialog.CloseDialog();
            });
        }

        static void UpdateLastUsedRepositoryPreference(string repository)
        {
            // Writing and saving the config is skipped when the stored repository already matches.
            if (PlasticGuiConfig.Get().Configuration.LastUsedRepository == repository)
                return;

            PlasticGuiConfig.Get().Configuration.LastUsedRepository = repository;
            PlasticGuiConfig.Get().Save();
        }
    }
}
