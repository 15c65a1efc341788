/*
 * Restores deleted items chosen in a diff, either at their original workspace paths or at paths
 * the user picks. Undelete first asks for confirmation and shows the path dialog only when the
 * default path is taken or its parent folder is missing. UndeleteToSpecifiedPaths shows the dialog
 * for every item. GetRestorePaths builds two parallel lists of items and paths, in which a Skip
 * drops one item and a Cancel ends the whole operation. The undeletes then run one by one on a
 * worker thread through a thread waiter, with progress text. After they finish, the callback shows
 * any error, or else refreshes the views and calls the end delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class UndeleteClientDiffsOperation
    {
        public static void UndeleteToSpecifiedPaths(
            WorkspaceInfo wkInfo,
            List<ClientDiffInfo> diffs,
            IRefreshView refreshView,
            IProgressControls progressControls,
            IGetRestorePathDialog getRestorePathDialog,
            IGuiMessage guiMessage,
            Action endOperationDelegate)
        {
            // Passing forceToAsk as true makes the path dialog appear for every item, without the
            // confirmation question that Undelete asks.
            UndeleteAskingRestorePathsIfNeeded(
                wkInfo, diffs, refreshView,
                progressControls, getRestorePathDialog,
                guiMessage, endOperationDelegate, true);
        }

        public static void Undelete(
            WorkspaceInfo wkInfo,
            List<ClientDiffInfo> diffs,
            IRefreshView refreshView,
            IProgressControls progressControls,
            IGetRestorePathDialog getRestorePathDialog,
            IGuiMessage guiMessage,
            Action endOperationDelegate)
        {
            // If the user answers no, no dialog appears and nothing is restored.
            if (!UserConfirmsUndelete(guiMessage))
                return;

            UndeleteAskingRestorePathsIfNeeded(
                wkInfo, diffs, refreshView,
                progressControls, getRestorePathDialog,
                guiMessage, endOperationDelegate, false);
        }

        static void UndeleteAskingRestorePathsIfNeeded(
            WorkspaceInfo wkInfo,
            List<ClientDiffInfo> diffs,
            IRefreshView refreshView,
            IProgressControls progressControls,
            IGetRestorePathDialog getRestorePathDialog,
            IGuiMessage guiMessage,
            Action endOperationDelegate,
            bool forceToAsk)
        {
            List<ClientDiffInfo> diffsToRestore;
            List<string> restorePaths;
            bool isCancelled;

            GetRestorePaths(wkInfo.ClientPath, diffs,
                getRestorePathDialog, forceToAsk,
                out diffsToRestore, out restorePaths,
                out isCancelled);

            // A Cancel on any item drops every path gathered so far, including those for earlier
            // items.
            if (isCancelled)
                return;

            // When every item was skipped, nothing is tracked, no progress is shown and the end
            // delegate is not called.
            if (diffsToRestore.Count == 0)
                return;

            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(wkInfo),
                "undelete from diffs");

            progressControls.ShowProgress(GetUndeletingItemsProgressText(diffsToRestore.Count));

            // The worker delegate writes this captured variable and the progress delegate reads
            // it, so the progress display shows the latest item being restored.
            string progressText = string.Empty;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(50);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Index i points to the same item in both lists, because GetRestorePaths
                    // always adds to them as a pair.
                    for (int i = 0; i < diffsToRestore.Count; i++)
                    {
                        // The item number is 1-based. For example, the third of five items reports
                        // 3 and 5 along with its workspace-relative target path.
                        progressText = GetUndeletingItemProgressText(
                            i + 1, diffsToRestore.Count,
                            WorkspacePath.GetWorkspaceRelativePath(wkInfo.ClientPath, restorePaths[i]));

                        // If a call throws, the loop stops there. Items restored before it stay
                        // restored and later items are not attempted.
                        PlasticGui.Plastic.API.UndeleteClientDiff(diffsToRestore[i], restorePaths[i]);
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Progress is hidden before checking for an error, so it disappears in both
                    // the success and failure cases.
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(guiMessage, waiter.Exception);
                        // After an error, the views are not refreshed and endOperationDelegate is
                        // not called.
                        return;
                    }

                    // Refreshing is optional. A null refreshView skips every refresh.
                    if (refreshView != null)
                    {
                        refreshView.ForType(ViewType.ItemsView);
                        refreshView.ForType(ViewType.WorkspaceExplorerView);
                        refreshView.ForType(ViewType.PendingChangesView);
                        refreshView.ForType(ViewType.CheckinView);
                        refreshView.ForType(ViewType.MergeView);
                        refreshView.ForType(ViewType.IncomingChangesView);
                    }

                    // endOperationDelegate runs only after every item was undeleted without an
                    // exception.
                    if (endOperationDelegate != null)
                        endOperationDelegate();
                },
                /*progressDelegate*/ delegate
                {
                    progressControls.ShowProgress(progressText);
                });
        }

        static void GetRestorePaths(
            string wkPath,
            List<ClientDiffInfo> diffs,
            IGetRestorePathDialog getRestorePathDialog,
            bool forceToAsk,
            out List<ClientDiffInfo> diffsToRestore,
            out List<string> restorePaths,
            out bool isCancelled)
        {
            // Both lists keep the same length and order. Each restorePaths entry belongs to the
            // diffsToRestore entry at the same index.
            diffsToRestore = new List<ClientDiffInfo>(diffs.Count);
            restorePaths = new List<string>(diffs.Count);

            isCancelled = false;

            // With more than one item the dialog receives showSkipButton as true, so Skip is
            // offered only in a multi-item undelete.
            bool isMultipleSelection = diffs.Count > 1;

            foreach (ClientDiffInfo clientDiff in diffs)
            {
                GetRestorePathData restorePathData = GetRestorePath(
                    wkPath,
                    clientDiff,
                    isMultipleSelection,
                    IsDirectory(clientDiff),
                    getRestorePathDialog,
                    forceToAsk);

                // The lists may hold some items at this point, but the caller ignores them once
                // isCancelled is true.
                if (restorePathData.Result == GetRestorePathData.ResultType.Cancel)
                {
                    isCancelled = true;
                    return;
                }

                if (restorePathData.Result == GetRestorePathData.ResultType.Skip)
                    continue;

                diffsToRestore.Add(clientDiff);
                restorePaths.Add(restorePathData.Path);
            }
        }

        /// <summary>
        /// The checks run in a fixed order: forced asking with no explanation, then a path already
        /// in use, then a missing parent folder. Only when none of them applies is the original
        /// path returned as OK without a dialog.
        /// </summary>
        static GetRestorePathData GetRestorePath(
            string wkPath,
            ClientDiffInfo clientDiff,
            bool isMultipleSelection,
            bool isDirectory,
            IGetRestorePathDialog getRestorePathDialog,
            bool forceToAsk)
        {
            // The default target is the item's repository path mapped into the workspace, which is
            // where it was before deletion.
            string restorePath = GetRestorePathFromDiff(wkPath, clientDiff);

            if (forceToAsk)
            {
                return getRestorePathDialog.GetRestorePath(
                    wkPath, restorePath, string.Empty,
                    isDirectory, isMultipleSelection);
            }

            // Each explanation text tells the user why the dialog appeared, and the dialog starts
            // with the default path filled in.
            if (ValidateRestorePath.IsPathAlreadyUsed(restorePath))
            {
                return getRestorePathDialog.GetRestorePath(
                    wkPath, restorePath,
                    PlasticLocalization.GetString(PlasticLocalization.Name.EnterRestorePathFormIsPathAlreadyUsedExplanation),
                    isDirectory, isMultipleSelection);
            }

            if (!Directory.Exists(PathHelper.GetParentPath(restorePath)))
            {
                return getRestorePathDialog.GetRestorePath(
                    wkPath, restorePath,
                    PlasticLocalization.GetString(PlasticLocalization.Name.EnterRestorePathFormParentDoesNotExistExplanation),
                    isDirectory, isMultipleSelection);
            }

            return new GetRestorePathData(restorePath, GetRestorePathData.ResultType.OK);
        }

        static string GetRestorePathFromDiff(string wkPath, ClientDiffInfo clientDiff)
        {
            // Converts the repository path into a local workspace path that uses the platform's
            // directory separator.
            return WorkspacePath.GetWorkspacePathFromCmPath(wkPath,
                clientDiff.DiffWithMount.Difference.Path, Path.DirectorySeparatorChar);
        }

        static string GetUndeletingItemsProgressText(int itemsCount)
        {
            // One item uses the singular text. Any other count uses the plural text with that
            // count.
            return itemsCount == 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeletingItemsSingular) :
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeletingItemsPlural, itemsCount);
        }

        static string GetUndeletingItemProgressText(
            int currentItemNum, int totalItemsCount, string restorePath)
        {
            // Progress for each item reuses the RevertingProgress text with the item number, the
            // total and the path.
            return PlasticLocalization.GetString(PlasticLocalization.Name.RevertingProgress,
                currentItemNum, totalItemsCount, restorePath);
        }

        static bool IsDirectory(ClientDiffInfo clientDiff)
        {
            return clientDiff.DiffWithMount.Difference.IsDirectory;
        }

        static bool UserConfirmsUndelete(IGuiMessage guiMessage)
        {
            return guiMessage.ShowYesNoQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmUndeleteTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmUndeleteMessage));
        }

        /// <summary>
        /// Implemented by the UI. It returns a GetRestorePathData whose Result is OK with a Path,
        /// Skip, or Cancel, and showSkipButton receives the multiple-selection flag.
        /// </summary>
        public interface IGetRestorePathDialog
        {
            GetRestorePathData GetRestorePath(
                string wkPath,
                string restorePath,
                string explanation,
                bool isDirectory,
                bool showSkipButton);
        }
    }
}
