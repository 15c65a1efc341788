/*
 * Creates a workspace, standard or dynamic, from the data gathered by a creation dialog, then
 * hands the resulting WorkspaceInfo to a callback that depends on the view. The three public entry
 * points differ only in that callback: refresh-and-select in the workspaces list, opening a
 * workspace window from the repositories view, or an open-and-update action supplied by the
 * caller. Each one routes into DoCreate. DoCreate shows progress and runs the creation through a
 * thread waiter. It calls the callback only when the waiter captured no exception.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using static PlasticGui.WorkspaceWindow.Home.Repositories.RepositoryOperations;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticGui.WorkspaceWindow.Home
{
    public static class CreateWorkspace
    {
        public static void ForWorkspacesView(
            WorkspaceCreationData wkCreationData,
            IProgressControls progressControls,
            IWorkspacesRefreshableView workspacesView)
        {
            DoCreate(wkCreationData, progressControls, workspacesView.RefreshAndSelect);
        }

        public static void ForRepositoriesView(
            WorkspaceCreationData wkCreationData,
            IProgressControls progressControls,
            IWindowHandler windowHandler)
        {
            DoCreate(
                wkCreationData,
                progressControls,
                workspaceInfoResult =>
                {
                    // windowHandler may be null, and then the workspace is still created but no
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
            // A false Result means the dialog was not confirmed, so nothing is created and no
            // progress is shown.
            if (!wkCreationData.Result)
                return;

            string currentProgressStep = string.Empty;

            currentProgressStep = PlasticLocalization.GetString(
                 PlasticLocalization.Name.CreatingWorkspace,
                 wkCreationData.WkName);

            progressControls.ShowProgress(currentProgressStep);

            // The operation delegate writes this and the after-operation delegate reads it; it
            // stays null if creation throws before the assignment.
            WorkspaceInfo workspaceInfoResult = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    workspaceInfoResult = wkCreationData.IsDynamicWorkspace ?
                        Plastic.API.CreateDynamicWorkspace(
                            wkCreationData.WkPath, wkCreationData.WkName,
                            wkCreationData.Repository) :
                        Plastic.API.CreateWorkspace(
                            wkCreationData.WkPath, wkCreationData.WkName,
                            wkCreationData.Repository);

                    if (wkCreationData.IsDynamicWorkspace)
                    {
                        // Reassigning the shared step text makes later progress updates show the
                        // mount wait instead of the creation message.
                        currentProgressStep = PlasticLocalization.GetString(
                            PlasticLocalization.Name.WaitingForDynamicWorkspaceToBeMounted,
                            wkCreationData.WkName);

                        // Waits for the mount, with a 30-second limit, before the default root is
                        // saved and before the callback can run.
                        CmConnection.Get().GetWorkspaceHandler().WaitUntilDynamicWorkspaceIsMounted(
                            workspaceInfoResult, TimeSpan.FromSeconds(30));
                    }

                    // The chosen path is saved as the default workspace root for every kind of
                    // workspace.
                    Plastic.ConfigAPI.SaveDefaultWorkspaceRoot(wkCreationData.WkPath);

                    // Gluon marking is skipped when no WorkspaceInfo came back.
                    if (wkCreationData.IsGluonWorkspace && workspaceInfoResult != null)
                        Plastic.API.SetAsGluonWorkspace(workspaceInfoResult);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    // On failure the exception is displayed and the callback is skipped, so the
                    // view never receives the possibly null result.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    afterOperationDelegate(workspaceInfoResult);
                },
                /*updateProgress*/ delegate
                {
                    // Re-shows whichever step text is current, so the message follows the switch
                    // from creating to waiting for the mount.
                    progressControls.ShowProgress(currentProgressStep);
                });
        }
    }
}
