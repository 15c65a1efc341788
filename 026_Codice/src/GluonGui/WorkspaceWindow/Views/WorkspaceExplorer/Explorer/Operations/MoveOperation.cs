/*
 * Cuts and pastes workspace items using a static cut list shared by every caller. Cut stores the
 * selected paths. HasCutItems and IsPathCut read them. Paste moves each cut path into a
 * destination directory on a worker thread, then selects the moved items and refreshes the checkin
 * and incoming changes views. The list is cleared by ClearCut, or after a paste that finished
 * without an exception.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.Help;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class MoveOperation
    {
        public static bool HasCutItems
        {
            get { return mCutPaths != null && mCutPaths.Count > 0; }
        }

        /// <summary>
        /// Stores the caller's list reference, so later changes to that list change what counts as
        /// cut.
        /// </summary>
        public static void Cut(List<string> selectedPaths)
        {
            mCutPaths = selectedPaths;
        }

        public static void ClearCut()
        {
            mCutPaths = null;
        }

        public static bool IsPathCut(string path)
        {
            if (!HasCutItems)
                return false;

            return mCutPaths.Contains(path);
        }

        /// <summary>
        /// Does nothing when nothing is cut or the destination is null.
        /// </summary>
        public static void Paste(
            ViewHost viewHost,
            IExplorerTreeRefreshableView explorerTreeView,
            IProgressControls progressControls,
            string destinationDirectory,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            PlasticGui.Help.ShowHelp.IHelpPanel helpPanel)
        {
            if (!HasCutItems)
                return;

            if (destinationDirectory == null)
                return;

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.MovingItems));

            // Filled on the worker thread and read after it ends, so the tree can select the moved
            // items.
            List<string> targetPaths = new List<string>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    string fileName;
                    string newFilePath;

                    foreach (string path in mCutPaths)
                    {
                        // Only the item's name is kept. It is joined to the destination directory
                        // to form the target path.
                        WorkspacePath.GetWorkspaceItemDirectory(path, null, out fileName);

                        newFilePath = WorkspacePath.ConcatWorkspacePath(
                            destinationDirectory, fileName);

                        targetPaths.Add(newFilePath);
                        // An exception stops the remaining moves. Moves already made are not
                        // undone.
                        PlasticGui.Plastic.API.Move(path, newFilePath,
                            MoveModifiers.MoveOnDisk | MoveModifiers.ThrowExOnPrivateDst);
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    // On failure the cut list is kept, so the paste can be tried again.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(
                            waiter.Exception);
                        return;
                    }

                    explorerTreeView.RefreshAndSelect(
                        targetPaths, guiHelpEvents, guiHelp, helpPanel);

                    viewHost.RefreshView(ViewType.CheckinView);
                    viewHost.RefreshView(ViewType.IncomingChangesView);

                    mCutPaths = null;
                });
        }

        static List<string> mCutPaths;
    }
}
