/*
 * Loads every workspace on a background thread and fills a table with them, re-selecting the
 * entries whose WorkspaceInfo was requested and applying the current filter text. It then picks
 * the workspace help to show. A volatile flag makes a call made during a running refresh return at
 * once. The flag is cleared in a finally block after the UI delegate runs, whether it fills the
 * table, displays an exception or throws.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Home.Workspaces;


namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public class FillWorkspacesTable
    {
        /// <summary>
        /// Read after loading, once for the table and once for the help, so the text in place when
        /// data arrives is used.
        /// </summary>
        public interface IGetFilterText
        {
            string Get();
        }

        public bool IsUpdating { get {return mbIsUpdating;} }

        public void FillTable(
            IPlasticTable<WorkspaceGuiEntry> table,
            List<WorkspaceInfo> workspacesToSelect,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            GuiHelp guiHelp,
            ShowHelp.IHelpPanel helpPanel,
            IGetFilterText getFilterText)
        {
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.Loading));

            List<WorkspaceGuiEntry> workspaces = new List<WorkspaceGuiEntry>();
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    workspaces = Plastic.API.GetAllWorkspaces();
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
                        // Help is chosen from the unfiltered workspace count together with the
                        // filter text.
                        ShowHelp.ForWorkspaces(guiHelp, workspaces.Count, getFilterText.Get(), helpPanel, false);
                    }
                    finally
                    {
                        mbIsUpdating = false;
                    }
                });
        }

        static List<WorkspaceGuiEntry> GetWorkspacesToSelect(
            List<WorkspaceGuiEntry> workspaces,
            List<WorkspaceInfo> workspacesToSelect)
        {
            // Null means no selection was requested and is passed to Fill as null. Matching relies
            // on WorkspaceInfo equality through Contains.
            if (workspacesToSelect == null)
                return null;

            return workspaces
                .Where(entry => workspacesToSelect.Contains(entry.Info))
                .ToList();
        }

        volatile bool mbIsUpdating = false;
    }
}
