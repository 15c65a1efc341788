/*
 * Picks or creates the branch that selected changesets are moved to, for a dialog that owns the
 * data object. The caller fills MoveChangesetsToBranchData with the mode and either a new branch
 * name or an existing branch, then calls AsyncSetUpTargetBranch. That method checks the fields on
 * the calling thread, then on a modal waiter either checks that the chosen branch has no
 * changesets or creates a child of the working branch. When it completes it stores TargetBranch
 * and closes the dialog. Field errors and precondition errors go to progressControls, and
 * exceptions go to ExceptionsHandler.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public class MoveChangesetsToBranchResult
    {
        public BranchInfo TargetBranch;
        public bool Result;
    }

    /// <summary>
    /// Holds the dialog's inputs, which are the constructor values plus the mode, NewBranchName and
    /// SelectedExistingBranch. It also holds TargetBranch, which is the output.
    /// </summary>
    public class MoveChangesetsToBranchData
    {
        public WorkspaceInfo WorkspaceInfo;
        public RepositorySpec RepositorySpec;
        public BranchInfo WorkingBranch;
        public BranchInfo SelectedExistingBranch;
        public string NewBranchName;
        public MoveChangesetsBranchMode MoveChangesetsBranchMode;
        /// <summary>
        /// Assigned only after the waiter finishes with no exception, no error message and a
        /// non-null branch, just before the dialog is closed.
        /// </summary>
        public BranchInfo TargetBranch;

        public MoveChangesetsToBranchData(
            WorkspaceInfo workspaceInfo,
            RepositorySpec repositorySpec,
            BranchInfo workingBranch)
        {
            WorkspaceInfo = workspaceInfo;
            RepositorySpec = repositorySpec;
            WorkingBranch = workingBranch;
        }
    }

    public static class MoveChangesetsActions
    {
        public static void AsyncSetUpTargetBranch(
            IPlasticDialogCloser dialog,
            IProgressControls progressControls,
            MoveChangesetsToBranchData moveChangesetsToBranchData)
        {
            // Runs before any progress is shown; on failure the error is already displayed and the
            // method returns without starting the waiter.
            if (!ValidateFields(
                    moveChangesetsToBranchData.MoveChangesetsBranchMode,
                    progressControls,
                    moveChangesetsToBranchData.NewBranchName,
                    moveChangesetsToBranchData.SelectedExistingBranch))
                return;

            // These locals are captured by the three delegates: the background delegate writes
            // them, the update delegate reads currentProgressStep, and the after delegate reads
            // the other two.
            string errorMessage = null;
            BranchInfo targetBranch = null;
            string currentProgressStep = PlasticLocalization.GetString(
                PlasticLocalization.Name.Validating);

            progressControls.ShowProgress(currentProgressStep);

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(() =>
            {
                // On failure errorMessage is set and targetBranch stays null, so the after
                // delegate shows that message.
                if (!ValidatePreConditions(
                        moveChangesetsToBranchData.RepositorySpec,
                        moveChangesetsToBranchData.MoveChangesetsBranchMode,
                        moveChangesetsToBranchData.SelectedExistingBranch,
                        out errorMessage))
                    return;

                if (moveChangesetsToBranchData.MoveChangesetsBranchMode ==
                    MoveChangesetsBranchMode.CreateNewBranch)
                {
                    // Sets the step text before the slow create call, so the update delegate shows
                    // the message formatted with the new branch name while it runs.
                    currentProgressStep = string.Format(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreatingBranch),
                        moveChangesetsToBranchData.NewBranchName);

                    // The new branch is created as a child of WorkingBranch in the given
                    // workspace.
                    targetBranch = Plastic.API.CreateChildBranch(
                        moveChangesetsToBranchData.WorkspaceInfo,
                        moveChangesetsToBranchData.WorkingBranch,
                        moveChangesetsToBranchData.NewBranchName);
                    return;
                }

                targetBranch = moveChangesetsToBranchData.SelectedExistingBranch;
            },
            /*afterOperationDelegate*/ () =>
            {
                progressControls.HideProgress();

                // The checks run in order: an exception first, then a validation message, then a
                // missing branch. Only when all three pass is the dialog closed.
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

                // A null branch with no error leaves the dialog open and shows nothing.
                if (targetBranch == null)
                    return;

                moveChangesetsToBranchData.TargetBranch = targetBranch;
                dialog.CloseDialog();
            },
            /*updateProgressDelegate*/ () =>
            {
                progressControls.ShowProgress(currentProgressStep);
            });
        }

        /// <summary>
        /// Checks only the field that the chosen mode needs: a non-empty name for a new branch, a
        /// selected branch for an existing one. Any other mode passes.
        /// </summary>
        static bool ValidateFields(
            MoveChangesetsBranchMode moveChangesetsBranchMode,
            IProgressControls progressControls,
            string newBranchEntryText,
            BranchInfo selectedExistingBranch)
        {
            if (moveChangesetsBranchMode == MoveChangesetsBranchMode.CreateNewBranch &&
                string.IsNullOrEmpty(newBranchEntryText))
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesNoBranchName));
                return false;
            }

            if (moveChangesetsBranchMode == MoveChangesetsBranchMode.SelectExistingBranch &&
                selectedExistingBranch == null)
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesSelectABranch));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only SelectExistingBranch has a server-side rule, which is that the branch must hold no
        /// changesets. A null errorMessage with a true result means the checks passed.
        /// </summary>
        static bool ValidatePreConditions(
            RepositorySpec repSpec,
            MoveChangesetsBranchMode moveChangesetsBranchMode,
            BranchInfo selectedExistingBranch,
            out string errorMessage)
        {
            errorMessage = null;

            if (moveChangesetsBranchMode != MoveChangesetsBranchMode.SelectExistingBranch)
                return true;

            // selectedExistingBranch is non-null here because ValidateFields rejected a null
            // branch in this mode before the waiter started.
            if (!IsBranchEmpty(repSpec, selectedExistingBranch.Name))
            {
                errorMessage =
                    PlasticLocalization.GetString(PlasticLocalization.Name.MoveChangesBranchMustBeEmpty);

                return false;
            }

            return true;
        }

        static bool IsBranchEmpty(
            RepositorySpec repSpec,
            string branchName)
        {
            // Runs a find query for the changesets whose branch equals the name, with the name
            // placed inside single quotes.
            QueryResult findRes = Plastic.API.FindQuery(
                repSpec,
                string.Format(
                    "find changeset where branch = '{0}'", branchName));

            // A null result, no result sets, or an empty first set all count as empty. For
            // example, a first set with 3 rows makes the branch non-empty.
            return findRes == null ||
                   findRes.Result.Length == 0 ||
                   findRes.Result[0].Count == 0;
        }
    }
}
