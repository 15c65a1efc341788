/*
 * Loads every workspace through the API on a non-modal thread waiter, wraps each one as a
 * WorkspaceGuiEntry, and fills the table, selecting the entries that match a given WorkspaceInfo
 * list. A volatile flag blocks overlapping loads and is cleared in finally. On error only the
 * exception is shown, and the table keeps its previous contents.
 */
using System.Collections.Generic;
using System.Linq;
using PlasticGui.Help;
using PlasticGui.Help.NewVersions;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.SwitcherWindow.Workspaces;

namespace PlasticGui.SwitcherWindow.Workspaces
{
    public class FillWorkspacesTable
    {
        public bool IsUpdating { get { return mbIsUpdating; } }

        public void FillTable(
            IPlasticTable<WorkspaceGuiEntry> table,
            List<WorkspaceInfo> workspacesToSelect,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            GuiHelp guiHelp,
            ShowHelp.IHelpPanel helpPanel,
            NewVersionNotificationControl newVersionNotificationControl,
            IGetFilterText getFilterText)
        {
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.Loading));

            List<WorkspaceGuiEntry> workspaces = new List<WorkspaceGuiEntry>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // This replaces the list held by the captured variable, which the
                    // after-operation delegate then reads.
                    workspaces = Plastic.API.GetAllWorkspaces().ConvertAll(
                        entry => new WorkspaceGuiEntry(entry.Info, entry.Location, entry.RepSpec));
                },
                /*afterOperationDelegate*/ delegate
                {
                    try
                    {
                        progressControls.HideProgress();

                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(guiMessage, waiter.Exception);
                            return;
                        }

                        table.Fill(
                            workspaces,
                            GetWorkspacesToSelect(workspaces, workspacesToSelect),
                            getFilterText.Get());

                        // The help receives the unfiltered workspace count together with the
                        // current filter text.
                        ShowHelp.ForWorkspaces(guiHelp,
                        workspaces.Count, getFilterText.Get(), helpPanel, false);
                    }
                    finally
                    {
                        mbIsUpdating = false;
                    }
                });
        }

        static List<WorkspaceGuiEntry> GetWorkspacesToSelect(
            List<WorkspaceGuiEntry> workspaces, List<WorkspaceInfo> workspacesToSelect)
        {
            // A null selection stays null rather than becoming an empty list. Otherwise entries
            // whose Info is found with List.Contains are kept in table order. With workspaces A, B
            // and C and a selection of C and A, the result is the entries for A and C.
            if (workspacesToSelect == null)
                return null;

            return workspaces.Where(entry => workspacesToSelect.Contains(entry.Info)).ToList();
        }

        public interface IGetFilterText
        {
            string Get();
        }

        volatile bool mbIsUpdating = false;
    }
}
