/*
 * Renames a workspace item. Controlled items are moved through Plastic.API.Move, and private items
 * through System.IO. Both paths show progress and do the move on a ThreadWaiter background
 * delegate. The completion delegate then hides progress, shows any exception, or else refreshes
 * the items view with the new path selected and refreshes the pending changes view.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common.Threading;
using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class RenameOperation
    {
        public static void Rename(
            IWorkspaceWindow window,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            bool bIsControlled,
            bool bIsDirectory,
            string oldPath,
            string newPath,
            NewIncomingChangesUpdater newIncomingChangesUpdater)
        {
            // A null or empty new path does nothing and shows no progress.
            if (string.IsNullOrEmpty(newPath))
                return;

            if (bIsControlled)
            {
                RenameControlled(window, itemsView, progressControls,
                    bIsDirectory, oldPath, newPath, newIncomingChangesUpdater);
                return;
            }

            RenamePrivate(window, itemsView, progressControls,
                    bIsDirectory, oldPath, newPath);
        }

        static void RenameControlled(
            IWorkspaceWindow window,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            bool bIsDirectory,
            string oldPath,
            string newPath,
            NewIncomingChangesUpdater newIncomingChangesUpdater)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.MovingItems, oldPath, newPath));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // Uses the same move modifiers as MoveOperation.Paste.
                    Plastic.API.Move(oldPath, newPath,
                        MoveModifiers.MoveOnDisk | MoveModifiers.ThrowExOnPrivateDst);
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Only the controlled branch refreshes incoming changes. RenamePrivate is not
                    // given the updater.
                    if (newIncomingChangesUpdater != null)
                        newIncomingChangesUpdater.Update(System.DateTime.Now);

                    List<string> paths = new List<string>();
                    paths.Add(newPath);

                    itemsView.RefreshAndSelect(paths);
                    window.RefreshView(ViewType.PendingChangesView);
                });
        }

        static void RenamePrivate(
            IWorkspaceWindow window,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            bool bIsDirectory,
            string oldPath,
            string newPath)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.MovingItems, oldPath, newPath));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // A directory is checked first. If neither a directory nor a file exists at
                    // oldPath, nothing is moved, yet the completion still refreshes and selects
                    // newPath without an error.
                    if (Directory.Exists(oldPath))
                    {
                        // Directory.Move throws if newPath already exists, and that exception is
                        // shown by the completion delegate.
                        Directory.Move(oldPath, newPath);
                        return;
                    }

                    // The two-argument File.Move throws if newPath already exists, which is
                    // reported the same way.
                    if (File.Exists(oldPath))
                        File.Move(oldPath, newPath);
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    List<string> paths = new List<string>();
                    paths.Add(newPath);

                    itemsView.RefreshAndSelect(paths);
                    window.RefreshView(ViewType.PendingChangesView);
                });
        }
    }
}
