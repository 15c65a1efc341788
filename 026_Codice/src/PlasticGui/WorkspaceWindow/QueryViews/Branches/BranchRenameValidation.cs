/*
 * Checks a proposed branch rename before its dialog closes. Two cheap checks run synchronously:
 * the name must be new and well formed. Then a modal worker checks for a clash under the parent
 * branch. The dialog closes only when every check passes, and otherwise the error is shown through
 * the progress controls.
 */
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public class BranchRenameValidation
    {
        public static void AsyncValidation(
            BranchRenameData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            // Renaming to the same last segment is rejected. For example, "/main/fix" renamed to
            // "fix" gets the provide-a-different-name error.
            if (data.NewName == BranchRenameUserInfo.GetShortBranchName(data.BranchInfo.Name))
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ProvideDifferentBranchName));
                return;
            }

            string errorMessage;
            if (!InputValidator.IsValidBranchName(data.NewName, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.Validating));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The worker looks for a clash among the parent branch's children and fills
                    // the shared errorMessage. The after-operation delegate treats any non-empty
                    // message as a failure.
                    InputValidator.CheckBranchExists(
                        data.RepSpec, data.BranchInfo.ParentBranch, data.NewName, out errorMessage);
                },
                /*afterOperationDelegate*/ delegate
                {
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
