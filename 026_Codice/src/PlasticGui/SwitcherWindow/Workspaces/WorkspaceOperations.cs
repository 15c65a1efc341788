/*
 * Runs workspace create, rename and delete actions for a refreshable workspaces view, reporting
 * progress through shared progress controls. Rename and delete follow the same pattern: show
 * progress, run the API call in a thread waiter, hide progress, then either display the exception
 * or refresh the view. Creation is handed off entirely to another helper.
 */
using System.Collections.Generic;
using System.Text;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.SwitcherWindow.Workspaces
{
    public class WorkspaceOperations
    {
        public WorkspaceOperations(
            IWorkspacesRefreshableView workspacesView,
            IProgressControls progressControls)
        {
            mWorkspacesView = workspacesView;
            mProgressControls = progressControls;
        }

        public void CreateWorkspace(WorkspaceCreationData wkCreationData)
        {
            SwitcherWindow.CreateWorkspace.ForWorkspacesView(
                wkCreationData,
                mProgressControls,
                mWorkspacesView);
        }

        public void RenameWorkspace(WorkspaceRenameData wkRenameData)
        {
            // A rename whose Result is false is dropped without touching progress or the API.
            if (!wkRenameData.Result)
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.RenamingWorkspace,
                    wkRenameData.NewName));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            WorkspaceInfo workspaceInfoResult = null;
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    workspaceInfoResult = Plastic.API.RenameWorkspace(
                        wkRenameData.WkInfo, wkRenameData.NewName);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The WorkspaceInfo returned by the rename is passed on so the refreshed view
                    // can select the renamed workspace.
                    mWorkspacesView.RefreshAndSelect(workspaceInfoResult);
                });
        }

        public void DeleteWorkspace(IList<WorkspaceInfo> wkInfos)
        {
            // Nothing happens unless ShowAlert, given the number of workspaces, returns true.
            if (!DeleteObjectsAlert.ShowAlert(wkInfos.Count))
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    wkInfos.Count == 1 ?
                        PlasticLocalization.Name.DeletingWorkspace :
                        PlasticLocalization.Name.DeletingWorkspaces,
                    GetWorkspaceNames(wkInfos)));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Workspaces are removed one at a time. An exception ends the loop, so later
                    // workspaces stay in place, and the view is not refreshed.
                    foreach (WorkspaceInfo wkInfo in wkInfos)
                        Plastic.API.RemoveWorkspace(wkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mWorkspacesView.Refresh();
                });
        }

        static string GetWorkspaceNames(IList<WorkspaceInfo> wkInfos)
        {
            // Each name is written as a space, the name and a comma, so ws1 and ws2 build " ws1,
            // ws2," and then " ws1, ws2".
            StringBuilder sb = new StringBuilder();
            foreach(WorkspaceInfo wk in wkInfos) {
                sb.AppendFormat(" {0},", wk.Name);
            }

            // remove last coma
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        readonly IWorkspacesRefreshableView mWorkspacesView;
        readonly IProgressControls mProgressControls;
    }
}
