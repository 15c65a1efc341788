/*
 * Runs workspace create, rename and delete operations for the workspaces view. Rename and delete
 * show progress and call the Plastic API on a background waiter. They then hide progress and
 * either display the exception or refresh the view. Creation is handed to
 * CreateWorkspace.ForWorkspacesView. Before a delete, workspaces reported active by the injected
 * IGetActiveWorkspaces are removed from the caller's list with a warning, and the rest need user
 * confirmation.
 */
using System.Collections.Generic;
using System.Text;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public class WorkspaceOperations
    {
        public interface IGetActiveWorkspaces
        {
            List<WorkspaceInfo> GetActiveWorkspaces();
        }

        public WorkspaceOperations(
            IWorkspacesRefreshableView workspacesView,
            IProgressControls progressControls,
            IGetActiveWorkspaces getActiveWorkspaces)
        {
            mWorkspacesView = workspacesView;
            mProgressControls = progressControls;
            mGetActiveWorkspaces = getActiveWorkspaces;
        }

        public void CreateWorkspace(WorkspaceCreationData wkCreationData)
        {
            PlasticGui.WorkspaceWindow.Home.CreateWorkspace.ForWorkspacesView(
                wkCreationData, mProgressControls, mWorkspacesView);
        }

        public void RenameWorkspace(WorkspaceRenameData wkRenameData)
        {
            // Result gates the operation: when it is false, nothing is shown or renamed.
            if (!wkRenameData.Result)
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.RenamingWorkspace,
                    wkRenameData.NewName));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            // Assigned by the background delegate and read by the completion delegate, which
            // selects the renamed workspace after the refresh.
            WorkspaceInfo workspaceInfoResult = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    workspaceInfoResult = Plastic.API.RenameWorkspace(wkRenameData.WkInfo, wkRenameData.NewName);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mWorkspacesView.RefreshAndSelect(workspaceInfoResult);
                });
        }

        public void DeleteWorkspace(IList<WorkspaceInfo> wkInfos)
        {
            // Removes entries from the caller's list in place, so the caller sees the shortened
            // list afterwards.
            RemoveActiveWorkspaces(wkInfos, mGetActiveWorkspaces);

            // If every selected workspace was active, or the list was empty, nothing is asked or
            // deleted.
            if (wkInfos.Count == 0)
                return;

            // The user confirms the count that remains after active workspaces were dropped.
            if (!DeleteObjectsAlert.ShowAlert(wkInfos.Count))
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(wkInfos.Count == 1 ?
                    PlasticLocalization.Name.DeletingWorkspace : PlasticLocalization.Name.DeletingWorkspaces,
                    GetWorkspaceNames(wkInfos)));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Deletions run one by one. An exception stops the loop, leaving later
                    // workspaces in place, and is shown afterwards without a refresh.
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

                    mWorkspacesView.RefreshAndSelect(null);
                });
        }

        //We remove the selected active workspaces from the list that will be removed and later we alert user
        private static void RemoveActiveWorkspaces(
            IList<WorkspaceInfo> wkInfos,
            IGetActiveWorkspaces getActiveWorkspaces)
        {
            // A null provider means no workspace counts as active, so none are filtered out.
            if (getActiveWorkspaces == null)
                return;

            List<WorkspaceInfo> activeWorkspaces = getActiveWorkspaces.GetActiveWorkspaces();

            if (activeWorkspaces == null || activeWorkspaces.Count == 0)
                return;

            List<WorkspaceInfo> selectedActiveWorkspaces = new List<WorkspaceInfo>();

            foreach (WorkspaceInfo wkInfo in wkInfos)
            {
                // Membership uses List.Contains, so it depends on how WorkspaceInfo defines
                // equality.
                if (activeWorkspaces.Contains(wkInfo))
                    selectedActiveWorkspaces.Add(wkInfo);
            }

            // Matches are collected first and removed afterwards because wkInfos cannot be changed
            // while it is being enumerated.
            if (selectedActiveWorkspaces.Count > 0)
            {
                ShowCantDeleteActiveWorkspacesWarning(selectedActiveWorkspaces);

                foreach (WorkspaceInfo wkInfo in selectedActiveWorkspaces)
                    wkInfos.Remove(wkInfo);
            }
        }

        private static void ShowCantDeleteActiveWorkspacesWarning(List<WorkspaceInfo> selectedActiveWorkspaces)
        {
            // One workspace gets a message naming it directly; several get a header line, a blank
            // line and the comma-separated names.
            if (selectedActiveWorkspaces.Count == 1)
            {
                GuiMessage.ShowWarning(PlasticLocalization.GetString(
                    PlasticLocalization.Name.WontDeleteOpenWorkspace, selectedActiveWorkspaces[0].Name));
                return;
            }

            StringBuilder message = new StringBuilder();
            message.AppendLine(PlasticLocalization.GetString(
                PlasticLocalization.Name.WontDeleteOpenWorkspaces));
            message.AppendLine();
            message.AppendLine(GetWorkspaceNames(selectedActiveWorkspaces));

            GuiMessage.ShowWarning(message.ToString());
        }

        private static string GetWorkspaceNames(IList<WorkspaceInfo> wkInfos)
        {
            StringBuilder sb = new StringBuilder();
            foreach (WorkspaceInfo wkInfo in wkInfos)
            {
                // Each name is written with a leading space and a trailing comma; e.g. a and b
                // build " a, b," before trimming.
                sb.AppendFormat(" {0},", wkInfo.Name);
            }

            // Drops the final comma, giving " a, b". Both callers pass only non-empty lists,
            // because an empty builder has no character to remove.
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        readonly IWorkspacesRefreshableView mWorkspacesView;
        readonly IProgressControls mProgressControls;
        readonly IGetActiveWorkspaces mGetActiveWorkspaces;
    }
}
