/*
 * Renames a workspace item. The caller's controlled flag decides between a move through the
 * Plastic API and a plain file-system move. Both routes show a progress message and run the move
 * on a worker thread through a thread waiter. They hide the progress afterwards and, on success,
 * refresh the explorer tree with the new path selected. The controlled route also refreshes the
 * incoming changes view besides the checkin view. An exception from the move is displayed and no
 * view is refreshed.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class RenameOperation
    {
        /// <summary>
        /// A null or empty new path returns before any progress is shown. The old path is not
        /// checked here.
        /// </summary>
        public static void Rename(
            ViewHost viewHost,
            IExplorerTreeRefreshableView explorerTreeView,
            IProgressControls progressControls,
            bool bIsControlled,
            bool bIsDirectory,
            string oldPath,
            string newPath,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            IHelpPanel helpPanel)
        {
            if (string.IsNullOrEmpty(newPath))
                return;

            // The caller's flag, not the state on disk, decides which kind of rename runs.
            if (bIsControlled)
            {
                RenameControlled(
                    viewHost,
                    explorerTreeView,
                    progressControls,
                    bIsDirectory,
                    oldPath,
                    newPath,
                    guiHelpEvents,
                    guiHelp,
                    helpPanel);

                return;
            }

            RenamePrivate(
                viewHost,
                explorerTreeView,
                progressControls,
                bIsDirectory,
                oldPath,
                newPath,
                guiHelpEvents,
                guiHelp,
                helpPanel);
        }

        static void RenameControlled(
            ViewHost viewHost,
            IExplorerTreeRefreshableView explorerTreeView,
            IProgressControls progressControls,
            bool bIsDirectory,
            string oldPath,
            string newPath,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            IHelpPanel helpPanel)
        {
            // The moving-items text is formatted with both the old and the new path.
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.MovingItems, oldPath, newPath));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Uses the same move modifiers as a paste in MoveOperation.
                    Plastic.API.Move(oldPath, newPath,
                        MoveModifiers.MoveOnDisk | MoveModifiers.ThrowExOnPrivateDst);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The tree is asked to select the new path, so the renamed item stays selected
                    // after the refresh.
                    List<string> renamedPath = new List<string>();
                    renamedPath.Add(newPath);

                    explorerTreeView.RefreshAndSelect(
                        renamedPath, guiHelpEvents, guiHelp, helpPanel);

                    viewHost.RefreshView(ViewType.CheckinView);
                    viewHost.RefreshView(ViewType.IncomingChangesView);
                });
        }

        static void RenamePrivate(
            ViewHost viewHost,
            IExplorerTreeRefreshableView explorerTreeView,
            IProgressControls progressControls,
            bool bIsDirectory,
            string oldPath,
            string newPath,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            IHelpPanel helpPanel)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.MovingItems, oldPath, newPath));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The kind of entry found on disk picks the call, checking directories first.
                    // A path that is neither a directory nor a file is left alone without an
                    // error.
                    if (Directory.Exists(oldPath))
                    {
                        Directory.Move(oldPath, newPath);
                        return;
                    }

                    if (File.Exists(oldPath))
                        File.Move(oldPath, newPath);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    List<string> renamedPath = new List<string>();
                    renamedPath.Add(newPath);

                    explorerTreeView.RefreshAndSelect(
                        renamedPath, guiHelpEvents, guiHelp, helpPanel);
                    // Only the checkin view is refreshed here, unlike the controlled rename, which
                    // also refreshes incoming changes.
                    viewHost.RefreshView(ViewType.CheckinView);
                });
        }
    }
}
