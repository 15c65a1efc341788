/*
 * Deletes workspace items after asking the user to confirm. The two public Delete overloads differ
 * in their prompt. One handles only private files and directories, using a simple alert and no
 * modifiers. The other also takes controlled items and asks a question whose answer sets the
 * delete modifiers. Both lead into a private Delete that removes private files, then private
 * directories, then controlled items in one worker delegate, publishing a progress text per item;
 * afterwards it either reports the error or refreshes the items and pending changes views.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class DeleteOperation
    {
        public static void Delete(
            IWorkspaceWindow wkWindow,
            IProgressControls progressControls,
            List<string> privateDirectories,
            List<string> privateFiles,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            Action endOperationDelegate)
        {
            // The alert sees only the count of private items; if it is declined, nothing is
            // deleted.
            int itemsToDelete = privateDirectories.Count
                + privateFiles.Count;

            if (!DeleteObjectsAlert.ShowAlert(itemsToDelete))
                return;

            // With an empty controlled list, the loop that uses the modifiers runs zero times, so
            // None has no effect here.
            Delete(
                wkWindow,
                progressControls,
                new List<string>(),
                privateDirectories,
                privateFiles,
                DeleteModifiers.None,
                newIncomingChangesUpdater,
                endOperationDelegate);
        }

        public static void Delete(
            IWorkspaceWindow wkWindow,
            IProgressControls progressControls,
            List<string> controlled,
            List<string> privateDirectories,
            List<string> privateFiles,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            Action endOperationDelegate)
        {
            int itemsToDelete = controlled.Count
                + privateDirectories.Count
                + privateFiles.Count;

            // The question offers a keep-on-disk choice only when at least one controlled item is
            // selected.
            DeleteAction action = DemandActionFromUser(itemsToDelete, controlled.Count > 0);
            if (action == DeleteAction.Cancel)
                return;

            // For controlled deletions, the "CheckOutParent" server modifier will be always used from the UI
            // since it's the expected behavior.
            DeleteModifiers modifiers = DeleteModifiers.CheckOutParent;
            // Example: choosing delete from disk yields CheckOutParent | DeleteOnDisk; choosing
            // not to delete from disk leaves CheckOutParent alone.
            if (action == DeleteAction.DeleteFromDisk)
                modifiers |= DeleteModifiers.DeleteOnDisk;

            Delete(
                wkWindow,
                progressControls,
                controlled,
                privateDirectories,
                privateFiles,
                modifiers,
                newIncomingChangesUpdater,
                endOperationDelegate);
        }

        /// <summary>
        /// Combines ShowQuestion and GetActionFromResponse, returning the user's choice as a
        /// DeleteAction.
        /// </summary>
        internal static DeleteAction DemandActionFromUser(int items, bool bControlledFilesSelected)
        {
            return GetActionFromResponse(
                ShowQuestion(items, bControlledFilesSelected));
        }

        static void Delete(
            IWorkspaceWindow wkWindow,
            IProgressControls progressControls,
            List<string> controlled,
            List<string> privateDirectories,
            List<string> privateFiles,
            DeleteModifiers deleteModifiers,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            Action endOperationDelegate)
        {
            int objectsToBeDeleted = controlled.Count + privateDirectories.Count + privateFiles.Count;

            // Example: one item shows the singular text; three items show the plural text
            // formatted with 3.
            progressControls.ShowProgress(objectsToBeDeleted == 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.DeletingObjectsSingular) :
                PlasticLocalization.GetString(PlasticLocalization.Name.DeletingObjectsPlural, objectsToBeDeleted));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            // Written by the worker delegate before each item and read by the progress delegate,
            // which shows the current item's name.
            string progressText = string.Empty;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    foreach (string file in privateFiles)
                    {
                        string filePath = file;
                        progressText = string.Format(
                            PlasticLocalization.GetString(PlasticLocalization.Name.DeletingProgress),
                            filePath);
                        // Private paths go through Platform.GetSymLinkPath before deletion;
                        // controlled paths are passed to the server API as they are.
                        BaseServices.DeleteFile(Platform.GetSymLinkPath(filePath));
                    }

                    foreach (string directory in privateDirectories)
                    {
                        string directoryPath = directory;
                        progressText = string.Format(
                            PlasticLocalization.GetString(PlasticLocalization.Name.DeletingProgress),
                            directoryPath);
                        // A directory that no longer exists, such as one nested in a directory
                        // already removed earlier in this loop, is skipped; existing ones are
                        // deleted recursively.
                        if (Directory.Exists(directoryPath))
                            Directory.Delete(Platform.GetSymLinkPath(directoryPath), true);
                    }

                    // Controlled items come last, each as a separate server call with the
                    // modifiers chosen by the caller; an exception stops the loop and leaves
                    // earlier deletions in place.
                    foreach (string controlledFile in controlled)
                    {
                        progressText = string.Format(
                            PlasticLocalization.GetString(PlasticLocalization.Name.DeletingProgress),
                            controlledFile);
                        Plastic.API.DeleteControlled(controlledFile, deleteModifiers);
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The refresh and the optional end callback happen only when no exception was
                    // raised.
                    if (newIncomingChangesUpdater != null)
                        newIncomingChangesUpdater.Update(DateTime.Now);

                    wkWindow.RefreshView(ViewType.ItemsView);
                    wkWindow.RefreshView(ViewType.PendingChangesView);

                    if (endOperationDelegate != null)
                        endOperationDelegate();
                },
                /*progressDelegate*/ delegate
                {
                    progressControls.ShowProgress(progressText);
                });
        }

        /// <summary>
        /// Both branches share the title, message, delete-from-disk and cancel labels; only with
        /// controlled items is the last button labelled as keeping files on disk, otherwise null is
        /// passed for it.
        /// </summary>
        static GuiMessage.GuiMessageResponseButton ShowQuestion(int items, bool bControlledFilesSelected)
        {
            if (bControlledFilesSelected)
                return GuiMessage.ShowQuestion(
                    items == 1 ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteDialogTitleSingular) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteDialogTitlePlural),
                    items == 1 ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteObjectsSingular) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteObjectsPlural, items),

                    items == 1 ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteFromDiskSingular) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteFromDiskPlural),

                    PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton),

                    items == 1 ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.DoNotDeleteFromDiskSingular) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.DoNotDeleteFromDiskPlural));

            return GuiMessage.ShowQuestion(
                items == 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteDialogTitleSingular) :
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteDialogTitlePlural),
                items == 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteObjectsSingular) :
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteObjectsPlural, items),

                items == 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteFromDiskSingular) :
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteFromDiskPlural),

                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton),
                null);
        }

        /// <summary>
        /// Positive maps to deleting from disk and Negative to keeping the files; any other
        /// response becomes Cancel.
        /// </summary>
        static DeleteAction GetActionFromResponse(GuiMessage.GuiMessageResponseButton response)
        {
            switch (response)
            {
                case GuiMessage.GuiMessageResponseButton.Positive:
                    return DeleteAction.DeleteFromDisk;
                case GuiMessage.GuiMessageResponseButton.Negative:
                    return DeleteAction.DoNotDeleteFromDisk;
                default:
                    return DeleteAction.Cancel;
            }
        }

        internal enum DeleteAction
        {
            DeleteFromDisk,
            Cancel,
            DoNotDeleteFromDisk
        }
    }
}
