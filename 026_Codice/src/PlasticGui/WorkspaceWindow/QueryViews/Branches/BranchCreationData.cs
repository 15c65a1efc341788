/*
 * Carries the inputs for a new branch, checks them before the creation dialog closes, and formats
 * the text naming where the branch starts. Validation runs the local name and comment checks first
 * and stops at the first failure, showing it through the progress controls. Only then does it
 * check, on a modal waiter thread, whether the branch already exists under the parent branch. The
 * after-operation callback hides the progress and closes the dialog only when the check raised no
 * exception and left no error message. Result starts false and nothing shown here sets it.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public struct BranchCreationData
    {
        public bool Result;

        internal RepositorySpec RepSpec;
        internal BranchInfo ParentBranchInfo;
        internal long ChangesetId;
        internal string BranchName;
        internal string Comments;
        internal IssueTrackers.TaskToMarkAsOpenData TaskToMarkAsOpenData;
        internal bool SwitchToBranch;

        public BranchCreationData(
            RepositorySpec repSpec,
            BranchInfo parentBranchInfo,
            long changesetId,
            string branchName,
            string comments,
            IssueTrackers.TaskToMarkAsOpenData taskToMarkAsOpenData,
            bool switchToBranch)
        {
            Result = false;
            RepSpec = repSpec;
            ParentBranchInfo = parentBranchInfo;
            ChangesetId = changesetId;
            // The name is trimmed once here, so the validators and the existence check all see the
            // same trimmed text.
            BranchName = branchName.Trim();
            Comments = comments;
            TaskToMarkAsOpenData = taskToMarkAsOpenData;
            SwitchToBranch = switchToBranch;
        }
    }

    public class BranchCreationValidation
    {
        public static void AsyncValidation(
            BranchCreationData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            string errorMessage;

            // These early returns happen before any progress is shown, so nothing needs hiding.
            if (!InputValidator.IsValidBranchName(data.BranchName, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            if (!InputValidator.IsValidComment(data.Comments, out errorMessage))
            {
                progressControls.ShowError(errorMessage);
                return;
            }

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.Validating));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            waiter.Execute(
            /*threadOperationDelegate*/ delegate
            {
                // errorMessage is captured by both delegates: the worker thread writes it and the
                // after-operation callback reads it.
                InputValidator.CheckBranchExists(
                    data.RepSpec, data.ParentBranchInfo.BranchId, data.BranchName,
                    out errorMessage);
            },
            /*afterOperationDelegate*/ delegate
            {
                progressControls.HideProgress();

                // An exception from the existence check is shown as is and keeps the dialog open.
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

                // The dialog closes only on this path, after every check has passed.
                dialog.CloseDialog();
            });
        }
    }

    public class BranchCreationUserInfo
    {
        public static string GetFromObjectString(
            RepositorySpec repSpec,
            BranchInfo parentBranchInfo,
            string changesetStr)
        {
            // With changesetStr "cs:12" and parent branch "/main", this gives "cs:12 on
            // br:/main@rep:" followed by the repository spec's string form.
            return string.Format("{0} on {1}@{2}",
                changesetStr,
                "br:" + parentBranchInfo.BranchName,
                "rep:" + repSpec);
        }

        public static string GetFromObjectString(
            RepositorySpec repSpec,            
            MarkerInfo labelInfo)
        {
            // A label named "v1" gives "lb:v1 of rep:" followed by the repository spec's string
            // form.
            return string.Format("{0} of {1}",
                "lb:" + labelInfo.Name,
                "rep:" + repSpec);
        }
    }
}
