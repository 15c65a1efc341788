/*
 * Reverts workspace items to the revisions shown in a diff, after the user confirms. The work runs
 * through a waiter: the first delegate resolves every diff to its workspace path and tree node,
 * then reverts the items one by one while recording a progress text. The progress delegate shows
 * that text, and the last delegate hides progress and reports any error. After success it
 * refreshes the workspace explorer, pending changes, checkin and incoming changes views and calls
 * the optional end delegate.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class RevertClientDiffsOperation
    {
        public static void RevertChanges(
            WorkspaceInfo wkInfo,
            List<ClientDiffInfo> diffs,
            IWorkspaceWindow window,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            Action endOperationDelegate)
        {
            // Declining the confirmation leaves everything untouched: no tracking event, no
            // progress and no revert.
            if (!UserConfirmsRevert(guiMessage))
                return;

            TrackFeatureUseEvent.For(
                Plastic.API.GetRepositorySpec(wkInfo), "revert from diffs");

            progressControls.ShowProgress(GetRevertProgressText(diffs.Count));

            // Written by the revert loop and read by the progress delegate, so the progress
            // display shows the item currently being reverted.
            string progressText = string.Empty;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(50);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    List<WorkspaceTreeNode> wkNodes;
                    List<string> wkPaths;
                    // All nodes are resolved before the first revert, so an item missing from the
                    // workspace stops the whole operation before any item is changed.
                    GetWorkspaceTreeNodes(wkInfo, diffs, out wkNodes, out wkPaths);

                    for (int i = 0; i < diffs.Count; i++)
                    {
                        // Items are counted from 1, e.g. the first of three items gives 1 and 3 in
                        // the progress text.
                        progressText = GetRevertingItemProgressText(
                            i + 1, diffs.Count, diffs[i].DiffWithMount.Difference.Path);

                        Plastic.API.RevertToClientDiffRevisions(
                            wkInfo, diffs[i], wkNodes[i], wkPaths[i]);
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    // On failure, progress is hidden and the error is shown, but no view is
                    // refreshed and the end delegate is not called.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(
                            guiMessage,
                            waiter.Exception);
                        return;
                    }

                    window.RefreshView(ViewType.WorkspaceExplorerView);
                    window.RefreshView(ViewType.PendingChangesView);
                    window.RefreshView(ViewType.CheckinView);
                    window.RefreshView(ViewType.IncomingChangesView);

                    if (endOperationDelegate != null)
                        endOperationDelegate();
                },
                /*updateProgressDelegate*/ delegate
                {
                    progressControls.ShowProgress(progressText);
                });
        }

        /// <summary>
        /// Produces two lists in the same order as the diffs, a workspace path and a tree node for
        /// each, which the revert loop reads by index.
        /// </summary>
        static void GetWorkspaceTreeNodes(
            WorkspaceInfo wkInfo,
            List<ClientDiffInfo> diffs,
            out List<WorkspaceTreeNode> wkNodes,
            out List<string> wkPaths)
        {
            wkNodes = new List<WorkspaceTreeNode>(diffs.Count);
            wkPaths = CalculateItemWorkspacePath.FromClientDiffInfos(wkInfo, diffs);

            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            for (int i = 0; i < diffs.Count; i++)
            {
                string wkPath = wkPaths[i];

                // A diff with no workspace path throws CmException naming the diff's path, because
                // there is no item to revert.
                if (string.IsNullOrEmpty(wkPath))
                    throw new CmException(
                        "CMD_GENERIC_ITEMDOESNOTEXIST", diffs[i].DiffWithMount.Difference.Path);

                WorkspaceTreeNode wkNode =
                    wkTreeHandler.WkGetWorkspaceTreeNode(wkPath);

                // A path with no tree node throws the same error, naming the workspace path
                // instead.
                if (wkNode == null)
                    throw new CmException(
                        "CMD_GENERIC_ITEMDOESNOTEXIST", wkPath);

                wkNodes.Add(wkNode);
            }
        }

        static bool UserConfirmsRevert(IGuiMessage guiMessage)
        {
            return guiMessage.ShowYesNoQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmRevertTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmRevertToClientDiffsMessage));
        }

        /// <summary>
        /// Picks the singular message for exactly one item and the plural message with the count
        /// otherwise, zero included.
        /// </summary>
        static string GetRevertProgressText(int itemsCount)
        {
            return itemsCount == 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.RevertingItemsSingular) :
                PlasticLocalization.GetString(PlasticLocalization.Name.RevertingItemsPlural, itemsCount);
        }

        static string GetRevertingItemProgressText(
            int currentItemNum, int totalItemsCount, string path)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.RevertingProgress, currentItemNum, totalItemsCount, path);
        }
    }
}
