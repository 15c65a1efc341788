/*
 * Prepares the target branch for moving pending changes. It either creates a child of the working
 * branch and switches the workspace to it, or takes an existing empty branch and moves its head to
 * the workspace changeset. MoveChangesToBranchData carries the dialog input in and the chosen
 * TargetBranch out. AsyncSetUpTargetBranch checks the fields first, does the repository work
 * through a modal ThreadWaiter, and on success stores TargetBranch and closes the dialog.
 */
using System.Collections;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class MoveChangesToBranchResult {
        public BranchInfo TargetBranch;
        public MoveChangesMode MoveChangesMode;
        public bool Result;
    }

    /// <summary>
    /// The constructor fills the workspace, repository, and working branch. The dialog then sets
    /// the mode plus either NewBranchName or SelectedExistingBranch. TargetBranch stays null until
    /// AsyncSetUpTargetBranch succeeds.
    /// </summary>
    public class MoveChangesToBranchData
    {
        public WorkspaceInfo WorkspaceInfo;
        public RepositorySpec RepositorySpec;
        public BranchInfo WorkingBranch;
        public BranchInfo SelectedExistingBranch;
        public string NewBranchName;
        public MoveChangesBranchMode MoveChangesBranchMode;
        public BranchInfo TargetBranch;

        public MoveChangesToBranchData(
            WorkspaceInfo workspaceInfo,
            RepositorySpec repositorySpec,
            BranchInfo workingBranch)
        {
            WorkspaceInfo = workspaceInfo;
            RepositorySpec = repositorySpec;
            WorkingBranch = workingBranch;
        }
    }

    public static class MoveChangesActions
    {
        /// <summary>
        /// When ValidateFields fails, it shows its error and returns before any progress is shown
        /// or any waiter runs.
        /// </summary>
        public static void AsyncSetUpTargetBranch(
            IPlasticDialogCloser dialog,
            IProgressControls progressControls,
            MoveChangesToBranchData moveChangesToBranchData)
        {
            if (!ValidateFields(moveChangesToBranchData.MoveChangesBranchMode,
                    progressControls, moveChangesToBranchData.NewBranchName,
                    moveChangesToBranchData.SelectedExistingBranch))
                return;

            // These locals are shared by the three delegates. The work delegate writes
            // errorMessage, targetBranch, and currentProgressStep; the progress and after
            // delegates read them.
            string errorMessage = null;
            BranchInfo targetBranch = null;
            string currentProgressStep = PlasticLocalization.GetString(PlasticLocalization.Name.Validating);
            progressControls.ShowProgress(currentProgressStep);

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // A failed precondition returns with errorMessage set and targetBranch null,
                    // so the after delegate shows the error.
                    if (!ValidatePreConditions(
                            moveChangesToBranchData.RepositorySpec,
                            moveChangesToBranchData.MoveChangesBranchMode,
                            moveChangesToBranchData.SelectedExistingBranch,
                            out errorMessage))
                        return;

                    if (moveChangesToBranchData.MoveChangesBranchMode ==
                        MoveChangesBranchMode.CreateNewBranch)
                    {
                        // Sets the step text before the branch call so the progress delegate can
                        // show which step is running.
                        currentProgressStep = string.Format(PlasticLocalization.GetString(
                            PlasticLocalization.Name.CreatingBranch),
                            moveChangesToBranchData.NewBranchName);
                        // CreateNewBranch also switches the workspace to the new branch.
                        targetBranch = CreateNewBranch(
                            moveChangesToBranchData.WorkingBranch,
                            moveChangesToBranchData.NewBranchName,
                            moveChangesToBranchData.WorkspaceInfo);
                    }
                    else
                    {
                        currentProgressStep = PlasticLocalization.GetString(PlasticLocalization.Name.UpdatingTargetBranchBase);
                        // For an existing branch, a non-empty branch stops here with errorMessage
                        // set. Otherwise the branch's head is moved to the workspace changeset.
                        if (!AdjustBranchBase(
                                moveChangesToBranchData.SelectedExistingBranch,
                                moveChangesToBranchData.WorkspaceInfo,
                                moveChangesToBranchData.RepositorySpec,
                                out errorMessage))
                            return;

                        targetBranch = moveChangesToBranchData.SelectedExistingBranch;
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Progress is hidden first on every path.
                    progressControls.HideProgress();

                    // An exception thrown during the work takes precedence over errorMessage.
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

                    // With no exception, no error, and no branch, the dialog stays open with no
                    // message.
                    if (targetBranch == null)
                        return;

                    moveChangesToBranchData.TargetBranch = targetBranch;
                    dialog.CloseDialog();
                },
                /*updateProgressDelegate*/ delegate
                {
                    progressControls.ShowProgress(currentProgressStep);
                });
        }

        static bool ValidateFields(
            MoveChangesBranchMode moveChangesBranchMode,
            IProgressControls progressControls,
            string newBranchEntryText,
            BranchInfo selectedExistingBranch)
        {
            // Only the field that matters for the chosen mode is checked. For example,
            // CreateNewBranch with "" shows the no-branch-name error, and SelectExistingBranch
            // with null shows the select-a-branch error.
            if (moveChangesBranchMode == MoveChangesBranchMode.CreateNewBranch &&
                string.IsNullOrEmpty(newBranchEntryText))
            {
                progressControls.ShowError(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.MoveChangesNoBranchName));

                return false;
            }

            if (moveChangesBranchMode == MoveChangesBranchMode.SelectExistingBranch &&
                selectedExistingBranch == null)
            {
                progressControls.ShowError(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.MoveChangesSelectABranch));
                return false;
            }

            return true;
        }

        static bool ValidatePreConditions(
            RepositorySpec repSpec,
            MoveChangesBranchMode moveChangesBranchMode,
            BranchInfo selectedExistingBranch,
            out string errorMessage)
        {
            errorMessage = null;

            // Only SelectExistingBranch is checked. Any changeset with revisions on that branch
            // rejects it, and CreateNewBranch always passes.
            if (moveChangesBranchMode != MoveChangesBranchMode.SelectExistingBranch)
                return true;

            IList changesets = GetChangesetsOnBranchWithRevisions(
                repSpec, selectedExistingBranch.Name);

            if (changesets != null && changesets.Count > 0)
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesBranchMustBeEmpty);
                return false;
            }

            return true;
        }

        static IList GetChangesetsOnBranchWithRevisions(RepositorySpec repSpec, string branchName)
        {
            // For example, branch name "X" gives "find changeset where branch = 'X' and
            // onlywithrevisions = 'T'".
            string query = string.Format(
                "find changeset where branch = '{0}' and onlywithrevisions = 'T'",
                branchName);

            QueryResult queryResult = Plastic.API.FindQuery(repSpec, query);

            // Returns null when there are no rows, so the caller treats a missing or empty result
            // the same way.
            if (queryResult == null || queryResult.Result.Length == 0 ||
                queryResult.Result[0].Count == 0)
            {
                return null;
            }

            return queryResult.Result[0];
        }

        static BranchInfo CreateNewBranch(BranchInfo parent, string branchName, WorkspaceInfo wkInfo)
        {
            // A failure in either call throws. The exception then reaches the waiter and is shown
            // by the after delegate.
            BranchInfo result = Plastic.API.CreateChildBranch(wkInfo, parent, branchName);

            Plastic.API.SwitchToBranch(wkInfo, result);

            return result;
        }

        static bool AdjustBranchBase(
            BranchInfo selectedExistingBranch,
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            out string errorMessage)
        {
            errorMessage = null;

            // Reads the workspace changeset before checking emptiness. This is a second emptiness
            // check by branch id, after the query in ValidatePreConditions.
            long wkChangeset = Plastic.API.GetCurrentChangesetOnWorkspace(wkInfo);

            bool bIsBranchEmpty = Plastic.API.IsBranchEmpty(repSpec,
                selectedExistingBranch.BranchId);

            if (!bIsBranchEmpty)
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.CantUpdateBraseChangesetBranchWithRevisions);
                return false;
            }

            // For example, a workspace at changeset 120 sets the branch head to 120.
            Plastic.API.UpdateBranchHead(repSpec,
                selectedExistingBranch.BranchId, wkChangeset);

            // Updates the in-memory BranchInfo to match. This same object later becomes
            // TargetBranch, so callers see the new base.
            selectedExistingBranch.Changeset = wkChangeset;
            return true;
        }
    }
}
