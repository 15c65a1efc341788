/*
 * Holds the choice made in the merge-needed dialog and validates it before the dialog closes.
 * Choosing to merge now closes the dialog at once. Otherwise the branch name is checked for syntax
 * on the calling thread. It is then checked against existing branches under the parent on a modal
 * waiter. Errors are shown through the progress controls, and the dialog stays open.
 */
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    /// <summary>
    /// Result starts false in the constructor. CheckinMergeNeededOperation does nothing unless
    /// Result is set to true.
    /// </summary>
    public struct CheckinMergeNeededData
    {
        public bool Result;
        internal RepositorySpec RepSpec;
        internal bool MergeNow;
        internal BranchInfo ParentBranchInfo;
        internal string BranchName;

        public CheckinMergeNeededData(
            RepositorySpec repSpec,
            BranchInfo parentBranchInfo,
            bool mergeNow,
            string branchName)
        {
            Result = false;
            RepSpec = repSpec;
            ParentBranchInfo = parentBranchInfo;
            MergeNow = mergeNow;
            BranchName = branchName;
        }
    }

    public class CheckinMergeNeededValidation
    {
        public static void AsyncValidation(
            CheckinMergeNeededData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls
            )
        {
            if (data.MergeNow)
            {
                dialog.CloseDialog();
                return;
            }

            // Syntax errors are reported before any progress is shown or background work starts.
            if (!InputValidator.IsValidBranchName(data.BranchName, out string errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.Validating));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            waiter.Execute(
                delegate
                {
                    // errorMessage is reused as the output here. A non-empty message after this
                    // call keeps the dialog open and shows the error.
                    InputValidator.CheckBranchExists(
                        data.RepSpec, data.ParentBranchInfo.BranchId, data.BranchName,
                        out errorMessage);
                },
                delegate
                {
                    // Progress is hidden first, whether the check threw, found a problem or
                    // passed.
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        progressControls.ShowError(errorMessage);
                        return;
                    }

                    dialog.CloseDialog();
                });
        }
    }
}
