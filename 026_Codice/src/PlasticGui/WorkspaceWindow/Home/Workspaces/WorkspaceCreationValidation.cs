/*
 * Validates the inputs for a new workspace in two stages. First it synchronously checks repository
 * spec, name and path, stopping at the first failure and showing its message. Then, on a
 * background thread under a modal waiter, it checks whether the workspace already exists. Only
 * when every check passes is the repository remembered as the last used one and the dialog closed,
 * so any error leaves the dialog open for correction. WorkspaceCreationData carries the inputs by
 * value.
 */
using Codice.Client.Common;
using Codice.Client.Common.Threading;


namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public struct WorkspaceCreationData
    {
        public bool Result;

        public string WkName;
        public string WkPath;
        public string Repository;

        public bool IsGluonWorkspace;
        public bool IsDynamicWorkspace;

        public WorkspaceCreationData(
            string name,
            string path,
            string repository,
            bool bIsGluonWk,
            bool bIsDynamicWorkspace)
        {
            // A struct constructor must assign every field, hence the explicit false.
            Result = false;

            WkName = name;
            WkPath = path;
            Repository = repository;

            IsGluonWorkspace = bIsGluonWk;
            IsDynamicWorkspace = bIsDynamicWorkspace;
        }
    }


    public class WorkspaceCreationValidation
    {
        public static void AsyncValidation(
            WorkspaceCreationData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            // Reused by the background check, where a null or empty message afterwards means the
            // check passed.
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

            if (!InputValidator.IsValidWorkspacePath(data.WkPath, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.Validating));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    InputValidator.CheckWorkspaceExists(data.WkName, data.WkPath, out errorMessage);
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

                    // Runs only after all checks pass, before the dialog closes.
                    UpdateLastUsedRepositoryPreference(data.Repository);

                    dialog.CloseDialog();
                });
        }


       /// <summary>
       /// Skips saving the configuration when the repository is unchanged, so Save runs only on an
       /// actual change.
       /// </summary>
       static void UpdateLastUsedRepositoryPreference(string repository)
        {
            if (PlasticGuiConfig.Get().Configuration.LastUsedRepository == repository)
                return;

            PlasticGuiConfig.Get().Configuration.LastUsedRepository = repository;
            PlasticGuiConfig.Get().Save();
        }
    }
}
