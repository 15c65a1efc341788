/*
 * Creates a regular or dynamic workspace from the data a creation dialog returns, then hands the
 * new WorkspaceInfo to a follow-up that depends on the calling view. The three public entry points
 * differ only in that follow-up: the workspaces list refreshes and selects it, the repositories
 * view opens a workspace window, and the home view runs a delegate it supplies. All three go
 * through DoCreate, which shows progress and runs the creation through a thread waiter. On
 * completion it hides progress and then either displays the exception or calls the follow-up.
 */
using Codice.CM.Common;
using PlasticGui.SwitcherWindow.Repositories;
using PlasticGui.SwitcherWindow.Workspaces;

namespace PlasticGui.SwitcherWindow
{
    public static class CreateWorkspace
    {
        public static void ForWorkspacesView(
            WorkspaceCreationData wkCreationData,
            IProgressControls progressControls,
            IWorkspacesRefreshableView workspacesView)
        {
            DoCreate(wkCreationData, progressControls,
                delegate (WorkspaceInfo workspaceInfo)
                {
                    workspacesView.RefreshAndSelect(workspaceInfo);
                });
        }

        public static void ForRepositoriesView(
            WorkspaceCreationData wkCreationData,
            IProgressControls progressControls,
            RepositoryOperations.IWindowHandler windowHandler)
        {
            DoCreate(wkCreationData, progressControls,
                delegate (WorkspaceInfo workspaceInfoResult)
                {
                    // windowHandler may be null; the workspace is then still created, but no
                    // window opens.
                    if (windowHandler != null)
                        windowHandler.LaunchWorkspaceWindow(workspaceInfoResult.ClientPath, true);
                });
        }

        public static void ForHomeView(
            WorkspaceCreationData wkCreationData,
            IProgressControls progressControls,
            System.Action<WorkspaceInfo> openAndUpdateWorkspaceDelegate)
        {
            DoCreate(wkCreationData, progressControls, openAndUpdateWorkspaceDelegate);
        }

        static void DoCreate(
            WorkspaceCreationData wkCreationData,
            IProgressControls progressControls,
            System.Action<WorkspaceInfo> afterOperationDelegate)
        {
            // Result false means the dialog was not accepted, so nothing is shown or created.
            if (!wkCreationData.Result)
                return;

            WorkspaceInfo workspaceInfoResult = null;
            // The work delegate and the third delegate given to Execute share this value. When the
            // dynamic branch changes it, the progress display shows the new text the next time
            // that delegate runs.
            string currentProgressStep = string.Empty;

            currentProgressStep = PlasticLocalization.GetString(
                PlasticLocalization.Name.CreatingWorkspace, wkCreationData.WkName);
            progressControls.ShowProgress(currentProgressStep);

            Codice.Client.Common.Threading.IThreadWaiter waiter =
                Codice.Client.Common.Threading.ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    workspaceInfoResult = wkCreationData.IsDynamicWorkspace ?
                        Plastic.API.CreateDynamicWorkspace(wkCreationData.WkPath, wkCreationData.WkName, wkCreationData.Repository) :
                        Plastic.API.CreateWorkspace(wkCreationData.WkPath, wkCreationData.WkName, wkCreationData.Repository);

                    // A dynamic workspace must be mounted before it can be used, so the work waits
                    // for the mount with a 30 second limit.
                    if (wkCreationData.IsDynamicWorkspace)
                    {
                        currentProgressStep = PlasticLocalization.GetString(
                            PlasticLocalization.Name.WaitingForDynamicWorkspaceToBeMounted,
                            wkCreationData.WkName);

                        Codice.Client.Common.CmConnection.Get().
                            GetWorkspaceHandler().WaitUntilDynamicWorkspaceIsMounted(
                                workspaceInfoResult, System.TimeSpan.FromSeconds(30));
                    }

                    // The chosen path is saved as the default workspace root for both regular and
                    // dynamic workspaces.
                    Plastic.ConfigAPI.SaveDefaultWorkspaceRoot(wkCreationData.WkPath);

                    // The null check keeps a missing creation result from being marked as a Gluon
                    // workspace.
                    if (wkCreationData.IsGluonWorkspace && workspaceInfoResult != null)
                        Plastic.API.SetAsGluonWorkspace(workspaceInfoResult);
                },
                delegate
                {
                    progressControls.HideProgress();

                    // An exception from the work delegate is displayed here and the follow-up is
                    // skipped, so a failed creation never reaches the follow-up.
                    if (waiter.Exception != null)
                    {
                        Codice.Client.Common.Threading.ExceptionsHandler.DisplayException(
                            waiter.Exception);
                        return;
                    }

                    afterOperationDelegate(workspaceInfoResult);
                },
                delegate
                {
                    progressControls.ShowProgress(currentProgressStep);
                });
        }
    }
}
