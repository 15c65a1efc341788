/*
 * Acts on the user's answer when a checkin first needs a merge. If the dialog result is false,
 * nothing happens. Choosing to merge now opens an overlapped merge view from the checkin's merge
 * source changeset. Any other choice creates a child branch and switches the workspace to it on a
 * background waiter, then repeats the checkin on the UI completion callback.
 */
using System;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    internal class CheckinMergeNeededOperation
    {
        internal static void Run(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow window, 
            IMergeViewLauncher mergeViewLauncher,
            CheckinOperation checkinOperation,
            CheckinMergeNeededData mergeNeededData,
            System.Action endOperationDelegate, 
            System.Action successOperationDelegate)
        {
            if (!mergeNeededData.Result)
                return;

            // The merge view is launched directly; the checkin is not repeated on this path.
            if (mergeNeededData.MergeNow)
            {
                mergeViewLauncher.MergeFrom(
                    checkinOperation.MergeSrcChangeset, 
                    EnumMergeType.OverlappedMerge);
                return;
            }

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // Runs in the background. The branch is created under the chosen parent with
                    // the entered name, and the workspace is switched to it.
                    BranchInfo newBranchInfo = Plastic.API.CreateChildBranch(
                        wkInfo, mergeNeededData.ParentBranchInfo, mergeNeededData.BranchName);

                    Plastic.API.SwitchToBranch(wkInfo, newBranchInfo);
                },
                delegate
                {
                    // On failure the checkin is not repeated. On success the window title is
                    // refreshed before the checkin runs again with the original callbacks.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    window.UpdateTitle();

                    checkinOperation.RepeatCheckin(
                        endOperationDelegate, 
                        successOperationDelegate);
                });
        }
    }
}
