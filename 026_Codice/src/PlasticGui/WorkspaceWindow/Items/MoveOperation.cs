/*
 * Cuts and pastes workspace items through a static list shared by all callers. Cut records the
 * paths. Paste moves each one into the destination directory on a background thread and
 * afterwards, on completion, refreshes the views and clears the cut. HasCutItems and IsPathCut
 * read the same list, so a cut stays pending until a paste succeeds or ClearCut runs.
 */
using System.Collections.Generic;

using Codice.Client.Common.Threading;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class MoveOperation
    {
        /// <summary>
        /// A null list and an empty list both count as having nothing cut.
        /// </summary>
        internal static bool HasCutItems { get { return mCutPaths != null && mCutPaths.Count > 0; } }

        public static void Cut(List<string> selectedPaths)
        {
            // The caller's list is stored and not copied, so later changes to that list change
            // what a paste moves.
            mCutPaths = selectedPaths;
        }

        public static void ClearCut()
        {
            mCutPaths = null;
        }

        public static void Paste(
            IWorkspaceWindow window,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            string destinationDirectory,
            NewIncomingChangesUpdater newIncomingChangesUpdater)
        {
            // Nothing happens, and no progress is shown, when nothing is cut or the destination is
            // null.
            if (!HasCutItems)
                return;

            if (destinationDirectory == null)
                return;

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.MovingItems));

            // This list is filled by the background delegate and read by the completion delegate
            // to select the moved items.
            List<string> targetPaths = new List<string>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    foreach (string path in mCutPaths)
                    {
                        string srcDirectoryName;

                        // The out value is appended to the destination directory to form each
                        // target path.
                        WorkspacePath.GetWorkspaceItemDirectory(
                            path, null, out srcDirectoryName);

                        string targetPath = WorkspacePath.ConcatWorkspacePath(
                            destinationDirectory, srcDirectoryName);

                        targetPaths.Add(targetPath);

                        // A thrown exception stops the loop. The error is then shown and the cut
                        // is kept, and items moved before the failure are not moved back by this
                        // code.
                        Plastic.API.Move(path, targetPath,
                            MoveModifiers.MoveOnDisk | MoveModifiers.ThrowExOnPrivateDst);
                    }
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The incoming-changes updater is optional and is skipped when null.
                    if (newIncomingChangesUpdater != null)
                      newIncomingChangesUpdater.Update(System.DateTime.Now);

                    itemsView.RefreshAndSelect(targetPaths);
                    window.RefreshView(ViewType.PendingChangesView);
                    // The cut is cleared only after a successful paste, once the views have been
                    // refreshed.
                    ClearCut();
                });
        }

        /// <summary>
        /// Uses exact string matching, so a path differing in case or separators is not reported as
        /// cut.
        /// </summary>
        public static bool IsPathCut(string path)
        {
            if (!HasCutItems)
                return false;

            return mCutPaths.Contains(path);
        }

        static List<string> mCutPaths;
    }
}
