/*
 * Switches the workspace to a branch, a changeset or a label from the GUI. Each switch method asks
 * for confirmation, returns if the window reports an operation in progress, and shows progress
 * tied to an UpdateNotifier. A waiter then runs the switch and recalculates the WorkingObjectInfo
 * in its first delegate. The completion delegate refreshes incoming changes, then either finishes
 * the switch (report, title, end of progress, view refresh) or ends progress and shows the
 * exception. The Run* methods store the switch result in the shared mUpdateResult field, which
 * FinishSwitchOperation later reads.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.Client.Common;
using Codice.CM.Common;

using GluonGui;

namespace PlasticGui.WorkspaceWindow.Update
{
    public class SwitchController
    {
        /// <summary>
        /// Supplies the questioner object passed to each API switch call. A new one is built for
        /// every switch with that switch's title and explanation text.
        /// </summary>
        public interface IContinueWithPendingChangesQuestionerBuilder
        {
            IContinueWithPendingChangesQuestioner Get(string title, string explanation);
        }

        internal void SwitchToBranch(
            RepositorySpec repSpec,
            BranchInfo branchInfo,
            bool bAskUserConfirmation,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate)
        {
            // Only branch switches can skip confirmation; changeset and label switches always ask.
            if (bAskUserConfirmation)
            {
                if (!ConfirmSwitch(PlasticLocalization.Name.SwitchToBranchTitle,
                    string.Format(PlasticLocalization.GetString(
                    PlasticLocalization.Name.SwitchToBranchConfirmation), branchInfo.BranchName)))
                    return;
            }

            // Confirmation comes before this check, so the user may accept and still see nothing
            // happen if another operation is running.
            if (mWorkspaceWindow.CheckOperationInProgress())
                return;

            // This delegate runs only after both checks pass, so a declined or blocked switch
            // calls neither the before delegate nor the end delegate.
            if (beforeStartingOperationDelegate != null)
                beforeStartingOperationDelegate();

            // The same notifier goes to the progress display and to the API call, which links the
            // two.
            UpdateNotifier notifier = new UpdateNotifier();

            mWorkspaceWindow.ShowUpdateProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.SwitchingToBranch, branchInfo.BranchName), notifier);

            // Shared by both waiter delegates: it is set in the background step and read in
            // completion. It stays null if the switch throws, but then it is not used.
            WorkingObjectInfo workingObjectInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // If the switch throws, the Calculate call that follows is skipped and the
                    // waiter records the exception.
                    RunSwitchToBranch(repSpec, branchInfo, notifier);
                    workingObjectInfo = WorkingObjectInfo.Calculate(mWkInfo);
                },
                delegate
                {
                    // Incoming changes are refreshed with the current time on success and on
                    // failure alike.
                    if (mNewIncomingChangesUpdater != null)
                        mNewIncomingChangesUpdater.Update(DateTime.Now);

                    if (waiter.Exception == null)
                    {
                        // For branches the end delegate runs after the outcome is checked; for
                        // changesets it runs before the outcome is checked, whatever it is.
                        FinishSwitchOperation(workingObjectInfo);

                        if (endOperationDelegate != null)
                            endOperationDelegate();
                    }
                    else
                    {
                        // FinishSwitchOperation is skipped on failure, so progress is ended here
                        // instead.
                        mWorkspaceWindow.EndUpdateProgress();

                        // The end delegate runs before the exception is shown.
                        if (endOperationDelegate != null)
                            endOperationDelegate();

                        ExceptionsHandler.DisplayException(waiter.Exception);
                    }
                });
        }

        internal void SwitchToChangeset(
            RepositorySpec repSpec,
            ChangesetInfo changesetInfo,
            Action beforeStartingOperationDelegate,
            Action endOperationDelegate)
        {
            // Unlike the branch message, this generic message does not include the changeset id.
            if (!ConfirmSwitch(PlasticLocalization.Name.SwitchToChangesetTitle,
                PlasticLocalization.GetString(PlasticLocalization.Name.SwitchToConfirmation)))
                return;

            if (mWorkspaceWindow.CheckOperationInProgress())
                return;

            if (beforeStartingOperationDelegate != null)
                beforeStartingOperationDelegate();

            UpdateNotifier notifier = new UpdateNotifier();

            mWorkspaceWindow.ShowUpdateProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.SwitchingToChangeset, changesetInfo.ChangesetId), notifier);

            WorkingObjectInfo workingObjectInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    RunSwitchToChangeset(repSpec, changesetInfo, notifier);
                    workingObjectInfo = WorkingObjectInfo.Calculate(mWkInfo);
                },
                delegate
                {
                    if (mNewIncomingChangesUpdater != null)
                        mNewIncomingChangesUpdater.Update(DateTime.Now);

                    // Unlike the branch switch, this runs before the outcome is checked.
                    if (endOperationDelegate != null)
                        endOperationDelegate();

                    if (waiter.Exception == null)
                    {
                        FinishSwitchOperation(workingObjectInfo);
                    }
                    else
                    {
                        mWorkspaceWindow.EndUpdateProgress();
                        ExceptionsHandler.DisplayException(waiter.Exception);
                    }
                });
        }

        /// <summary>
        /// Label switches take no before or end delegates.
        /// </summary>
        internal void SwitchToLabel(
            RepositorySpec repSpec,
            MarkerInfo labelInfo)
        {
            if (!ConfirmSwitch(PlasticLocalization.Name.SwitchToLabelTitle,
                PlasticLocalization.GetString(PlasticLocalization.Name.SwitchToLabelConfirmation)))
                return;

            if (mWorkspaceWindow.CheckOperationInProgress())
                return;

            UpdateNotifier notifier = new UpdateNotifier();

            mWorkspaceWindow.ShowUpdateProgress(PlasticLocalization.GetString(
               PlasticLocalization.Name.SwitchingToLabel, labelInfo.Name), notifier);

            WorkingObjectInfo workingObjectInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    RunSwitchToLabel(repSpec, labelInfo, notifier);
                    workingObjectInfo = WorkingObjectInfo.Calculate(mWkInfo);
                },
                delegate
                {
                    if (mNewIncomingChangesUpdater != null)
                        mNewIncomingChangesUpdater.Update(DateTime.Now);

                    if (waiter.Exception == null)
                    {
                        FinishSwitchOperation(workingObjectInfo);
                    }
                    else
                    {
                        mWorkspaceWindow.EndUpdateProgress();
                        ExceptionsHandler.DisplayException(waiter.Exception);
                    }
                });
        }

        /// <summary>
        /// Stores the collaborators. Only newIncomingChangesUpdater is checked for null later; the
        /// others are used directly.
        /// </summary>
        public SwitchController(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            ViewType viewType,
            IUpdateReport updateReport,
            IContinueWithPendingChangesQuestionerBuilder pendingChangesQuestionerBuilder,
            INewIncomingChangesUpdater newIncomingChangesUpdater
            )
        {
            mWkInfo = wkInfo;
            mWorkspaceWindow = workspaceWindow;
            mViewType = viewType;
            mUpdateReport = updateReport;
            mContinueWithPendingChangesQuestionerBuilder = pendingChangesQuestionerBuilder;
            mNewIncomingChangesUpdater = newIncomingChangesUpdater;
        }

        void RunSwitchToBranch(
            RepositorySpec repSpec,
            BranchInfo branchInfo,
            UpdateNotifier notifier)
        {
            // Cleared first so that if the API call throws, the field no longer holds a previous
            // switch's result.
            mUpdateResult = null;

            string title = PlasticLocalization.GetString(
                PlasticLocalization.Name.SwitchToBranchTitle);

            // The SwitchToExplanation template is filled with the switch-to-branch menu item text.
            string explanation = string.Format(PlasticLocalization.GetString(
                PlasticLocalization.Name.SwitchToExplanation),
                PlasticLocalization.GetString(
                PlasticLocalization.Name.BranchMenuItemSwitchToBranch));

            mUpdateResult = Plastic.API.SwitchToBranch(mWkInfo, repSpec,
                branchInfo, mContinueWithPendingChangesQuestionerBuilder.Get(
                    title, explanation), null, null, notifier);
        }

        void RunSwitchToChangeset(
            RepositorySpec repSpec,
            ChangesetInfo changesetInfo,
            UpdateNotifier notifier)
        {
            mUpdateResult = null;

            string title = PlasticLocalization.GetString(
                PlasticLocalization.Name.SwitchToChangesetTitle);

            string explanation = string.Format(PlasticLocalization.GetString(
                PlasticLocalization.Name.SwitchToExplanation),
                PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetMenuItemSwitchToChangeset));

            // A changeset switch also needs the changeset's branch, which is looked up in
            // BranchInfoCache by the changeset's BranchId.
            mUpdateResult = Plastic.API.SwitchToChangeset(mWkInfo, repSpec,
                BranchInfoCache.GetBranch(repSpec, changesetInfo.BranchId),
                changesetInfo,
                mContinueWithPendingChangesQuestionerBuilder.Get(title, explanation),
                null, null, notifier);
        }

        void RunSwitchToLabel(
            RepositorySpec repSpec,
            MarkerInfo labelInfo,
            UpdateNotifier notifier)
        {
            mUpdateResult = null;

            string title = PlasticLocalization.GetString(
                PlasticLocalization.Name.SwitchToLabelTitle);

            // Label switches use a dedicated explanation that is not formatted.
            string explanation = PlasticLocalization.GetString(
                PlasticLocalization.Name.SwitchToLabelExplanation);

            mUpdateResult = Plastic.API.SwitchToLabel(mWkInfo, repSpec,
                labelInfo,
                mContinueWithPendingChangesQuestionerBuilder.Get(title, explanation),
                null, null, notifier);
        }

        /// <summary>
        /// The report is shown only when the result has messages. Progress ends after the title
        /// update, and then the working object views for mViewType and the items and pending
        /// changes views are refreshed with the recalculated info.
        /// </summary>
        void FinishSwitchOperation(WorkingObjectInfo workingObjectInfo)
        {
            if (HasUpdateResult())
                ShowUpdateReport(mUpdateResult.GetMessages());

            mWorkspaceWindow.UpdateTitle();
            mWorkspaceWindow.EndUpdateProgress();

            mWorkspaceWindow.RefreshWorkingObjectViews(
                mViewType, workingObjectInfo);

            mWorkspaceWindow.RefreshView(ViewType.ItemsView);
            mWorkspaceWindow.RefreshView(ViewType.PendingChangesView);
        }

        void ShowUpdateReport(IList reportLines)
        {
            mUpdateReport.Show(mWkInfo, reportLines);
        }

        bool ConfirmSwitch(
            PlasticLocalization.Name title,
            string message)
        {
            // Returns true when the user accepts the question, which uses the localized title, the
            // given message and a Switch button.
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(title),
                message,
                PlasticLocalization.GetString(
                PlasticLocalization.Name.SwitchButton));
        }

        bool HasUpdateResult()
        {
            // False when no result was stored or it carries no messages. GetMessages is called
            // here and again in FinishSwitchOperation.
            return mUpdateResult != null && mUpdateResult.GetMessages().Count > 0;
        }

        IContinueWithPendingChangesQuestionerBuilder mContinueWithPendingChangesQuestionerBuilder;

        IUpdateReport mUpdateReport;

        /// <summary>
        /// Written by the Run* methods on the waiter's background step and read by
        /// FinishSwitchOperation in completion.
        /// </summary>
        IUpdateResult mUpdateResult = null;

        IWorkspaceWindow mWorkspaceWindow;

        Codice.CM.Common.WorkspaceInfo mWkInfo;
        INewIncomingChangesUpdater mNewIncomingChangesUpdater;
        /// <summary>
        /// The view type passed to RefreshWorkingObjectViews after every successful switch.
        /// </summary>
        ViewType mViewType;
    }
}
