/*
 * Deletes items chosen in the workspace explorer after the user confirms. Both public overloads
 * count the items, ask the user through a dialog and return if the user refuses. They then call
 * the private overload with a set of delete modifiers. The private-only overload passes an empty
 * controlled list and no modifiers. The mixed overload always checks out the parent and adds
 * on-disk deletion only when the user picks that action. The private overload deletes on a worker
 * thread through a thread waiter, writing the current path into a progress string that the
 * progress delegate displays, and on success refreshes three views.
 */
using System.IO;
using System.Collections.Generic;

using Codice.Client.Commands;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class DeleteOperation
    {
        /// <summary>
        /// Used for selections holding only private items. The dialog counts directories and files
        /// together, so 2 directories and 3 files ask about 5 items.
        /// </summary>
        public static void Delete(
            ViewHost viewHost,
            IProgressControls progressControls,
            List<string> privateDirectories,
            List<string> privateFiles)
        {
            int totalItems = privateDirectories.Count + privateFiles.Count;

            // A refusal ends here, with no progress shown and nothing deleted.
            if (!DeleteObjectsAlert.ShowAlert(totalItems))
                return;

            // With an empty controlled list no DeleteControlled call runs, so DeleteModifiers.None
            // is never passed to the API.
            Delete(
                viewHost, 
                progressControls,
                new List<string>(),
                privateDirectories,
                privateFiles,
                DeleteModifiers.None);
        }

        /// <summary>
        /// Used for selections that may hold controlled items as well as private ones.
        /// </summary>
        public static void Delete(
            ViewHost viewHost,
            IProgressControls progressControls,
            List<string> controlled,
            List<string> privateDirectories,
            List<string> privateFiles)
        {
            int totalItems = controlled.Count + privateDirectories.Count + privateFiles.Count;

            // The dialog is told whether the selection contains any controlled item, alongside the
            // total count.
            PlasticGui.WorkspaceWindow.Items.DeleteOperation.DeleteAction action =
                PlasticGui.WorkspaceWindow.Items.DeleteOperation.DemandActionFromUser(
                    totalItems,
                    controlled.Count > 0);

            if (action == PlasticGui.WorkspaceWindow.Items.DeleteOperation.DeleteAction.Cancel)
                return;

            // CheckOutParent is set for every action that is not Cancel. DeleteOnDisk is added
            // only for DeleteFromDisk.
            DeleteModifiers modifiers = DeleteModifiers.CheckOutParent;

            if (action == PlasticGui.WorkspaceWindow.Items.DeleteOperation.DeleteAction.DeleteFromDisk)
                modifiers |= DeleteModifiers.DeleteOnDisk;

            Delete(viewHost,
                progressControls,
                controlled,
                privateDirectories,
                privateFiles,
                modifiers);
        }

        /// <summary>
        /// Does the actual work for both public overloads: it shows a starting message, runs the
        /// deletions off the UI thread, then reports the outcome.
        /// </summary>
        static void Delete(
            ViewHost viewHost,
            IProgressControls progressControls,
            List<string> controlled,
            List<string> privateDirectories,
            List<string> privateFiles,
            DeleteModifiers deleteModifiers)
        {
            int totalItems = controlled.Count + privateDirectories.Count + privateFiles.Count;
            // Exactly one item uses the singular text. Any other count, including zero, uses the
            // plural text with the number.
            progressControls.ShowProgress(totalItems == 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.DeletingObjectsSingular) :
                PlasticLocalization.GetString(PlasticLocalization.Name.DeletingObjectsPlural,
                    totalItems));

            Codice.Client.Common.Threading.IThreadWaiter waiter =
                Codice.Client.Common.Threading.ThreadWaiter.GetWaiter();

            // The worker delegate writes this string and the progress delegate reads it, so the
            // display shows the path most recently started.
            string progressText = string.Empty;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    string path;

                    // Items are handled in this order: private files, then private directories,
                    // then controlled items. An exception ends the work, and items already handled
                    // stay deleted.
                    foreach(string file in privateFiles)
                    {
                        path = file;
                        progressText = string.Format(
                            PlasticLocalization.GetString(PlasticLocalization.Name.DeletingProgress),
                            path);
                        // File.Delete does nothing when the file is already missing.
                        File.Delete(path);
                    }

                    foreach (string dir in privateDirectories)
                    {
                        path = dir;
                        progressText = string.Format(
                            PlasticLocalization.GetString(PlasticLocalization.Name.DeletingProgress),
                            path);
                        // The check skips a directory already gone, such as one nested in a
                        // directory deleted earlier. The true argument removes the directory's
                        // contents recursively.
                        if (Directory.Exists(path))
                            Directory.Delete(path, true);
                    }

                    foreach (string path1 in controlled)
                    {
                        progressText = string.Format(
                            PlasticLocalization.GetString(PlasticLocalization.Name.DeletingProgress),
                            path1);

                        // Controlled items go through the Plastic API with the modifiers chosen by
                        // the caller.
                        PlasticGui.Plastic.API.DeleteControlled(path1, deleteModifiers);
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Progress is hidden before the outcome is checked, so it closes on both
                    // failure and success.
                    progressControls.HideProgress();

                    // On failure the exception is shown and no view is refreshed, even if some
                    // items were already deleted.
                    if (waiter.Exception != null)
                    {
                        Codice.Client.Common.Threading.ExceptionsHandler.DisplayException(
                            waiter.Exception);
                        return;
                    }
                    
                    viewHost.RefreshView(ViewType.WorkspaceExplorerView);
                    viewHost.RefreshView(ViewType.CheckinView);
                    viewHost.RefreshView(ViewType.IncomingChangesView);
                },
                /*updateProgressDelegate*/ delegate
                {
                    progressControls.ShowProgress(progressText);
                });
        }
    }
}
