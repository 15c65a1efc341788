/*
 * Shelves selected pending changes through a chain of background steps, each started from the
 * previous step's completion delegate. Shelve searches for dependencies and adds them to the
 * selected list, and ShelveWithLocalChanges settles whether to undo afterwards and applies local
 * changes to get the paths. The private Shelve stores those paths and saves the comment, and
 * UndoChangesAndFinish optionally reverts them before Finish refreshes views and reports success.
 * Every step shows progress, hides it when its worker ends, and stops at the first exception after
 * displaying it.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class ShelveOperation
    {
        public ShelveOperation(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow window,
            IViewSwitcher switcher,
            IPendingChangesView view,
            IProgressControls progressControls)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mSwitcher = switcher;
            mView = view;
            mProgressControls = progressControls;

            // Dependencies are checked with the checkin checker.
            mDependenciesHandler = new DependenciesHandler(
                mWkInfo, mView, new CheckinChangesDependenciesChecker());
        }

        internal void Shelve(
            List<ChangeInfo> changesToShelve, List<ChangeInfo> dependenciesCandidates,
            string comment, System.Action dontAskAgainUndoLinkClick,
            System.Action<CheckinResult> successOperationDelegate)
        {
            string progressText = PlasticLocalization.GetString(
                PlasticLocalization.Name.SearchingDependencies);
            // Progress is shown before the worker starts; the progress delegate below redisplays
            // whatever text the worker last set.
            mProgressControls.ShowProgress(progressText);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    mDependenciesHandler.SearchDependencies(
                        changesToShelve, dependenciesCandidates);

                    // progressText is a captured local, so this reassignment on the worker thread
                    // is what the progress delegate shows for the second phase.
                    progressText = PlasticLocalization.GetString(
                        PlasticLocalization.Name.ApplyingDependencies);

                    // The same list object is then passed on as the items to shelve.
                    mDependenciesHandler.AddDependenciesToSelectedItems(changesToShelve);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        // On failure the pending changes view is refreshed and nothing is shelved.
                        mWindow.RefreshView(ViewType.PendingChangesView);
                        return;
                    }

                    ShelveWithLocalChanges(
                        changesToShelve, comment,
                        dontAskAgainUndoLinkClick,
                        successOperationDelegate);
                },
                /*progressDelegate*/ delegate
                {
                    mProgressControls.ShowProgress(progressText);
                });
        }

        void ShelveWithLocalChanges(
            List<ChangeInfo> selectedItems, string comment,
            System.Action dontAskAgainUndoLinkClick,
            System.Action<CheckinResult> successOperationDelegate)
        {
            // An empty or null selection ends the operation with no message.
            if (selectedItems == null || selectedItems.Count == 0)
                return;

            UndoBehavior undoBehavior = UserWantsUndoChangesAfterShelve(dontAskAgainUndoLinkClick);

            // Ask only comes back when the dialog was dismissed without a choice, since a
            // configured Ask always prompts; it cancels the shelve.
            if (undoBehavior == UndoBehavior.Ask)
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyLocalChanges));

            // Carries the applied paths from the worker thread to the completion delegate.
            ThreadSafeValue<string[]> pathsToShelve = new ThreadSafeValue<string[]>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    LocalChangesApplierResult result = LocalChangesApplier.ApplyLocalChanges(
                        mWkInfo, selectedItems, LocalChangesApplier.Operation.Checkin);

                    // A null applier result leaves the value null, and the shelve then stops
                    // below.
                    pathsToShelve.Value = result == null ? null : result.PendingChangesPaths.ToArray();
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Stops silently when the applier gave no result.
                    if (pathsToShelve.Value == null)
                        return;

                    Shelve(
                        selectedItems,
                        new List<string>(pathsToShelve.Value),
                        comment, successOperationDelegate,
                        undoBehavior == UndoBehavior.UndoChanges);
                });
        }

        void Shelve(
            List<ChangeInfo> selectedItems, List<string> pathsToProceed,
            string comment, System.Action<CheckinResult> successOperationDelegate,
            bool bUserWantsUndoChangesAfterShelve)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelvingPendingChanges));

            // Both locals are written on the worker and read in the completion delegate.
            CheckinResult result = null;
            string defaultComment = string.Empty;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    result = Plastic.API.ShelveChanges(pathsToProceed.ToArray(), comment);

                    // Fetches the header text used to reset the view's comment after a successful
                    // shelve.
                    defaultComment = GetDefaultComment.GetHeaderStr(mWkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // A null shelve result leaves the comment history and views unchanged.
                    if (result == null)
                        return;

                    // The comment joins the recent-comments history only after the shelve
                    // succeeded.
                    SaveShelveComment(comment);

                    mView.SetDefaultComment(defaultComment);

                    if (!bUserWantsUndoChangesAfterShelve)
                    {
                        Finish(result, successOperationDelegate);
                        return;
                    }

                    UndoChangesAndFinish(
                        selectedItems, pathsToProceed, result, successOperationDelegate);
                });
        }

        void UndoChangesAndFinish(
            List<ChangeInfo> selectedItems, List<string> pathsToProceed,
            CheckinResult result, System.Action<CheckinResult> successOperationDelegate)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoingPendingChanges));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Reverts exactly the paths that were shelved, not the selected list.
                    Plastic.API.UndoShelvedChanges(mWkInfo, pathsToProceed.ToArray());
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Drops the check marks and changes-to-check entries of the undone items so
                    // the refreshed view does not reselect them.
                    mView.CleanCheckedElements(selectedItems);

                    mView.ClearChangesToCheck(pathsToProceed);

                    // The merge view is disabled unless the switcher reports the incoming changes
                    // view.
                    if (!mSwitcher.IsIncomingChangesView())
                        mSwitcher.DisableMergeView();

                    // The items view is refreshed here; Finish then refreshes the shelve-related
                    // views.
                    mWindow.RefreshView(ViewType.ItemsView);

                    Finish(result, successOperationDelegate);
                });
        }

        /// <summary>
        /// Refreshes the shelves, pending changes and branch explorer views even when result is
        /// null; only a non-null result clears the comments and reaches the optional success
        /// delegate.
        /// </summary>
        void Finish(
            CheckinResult result, System.Action<CheckinResult> successOperationDelegate)
        {
            mWindow.RefreshView(ViewType.ShelvesView);
            mWindow.RefreshView(ViewType.PendingChangesView);
            mWindow.RefreshView(ViewType.BranchExplorerView);

            if (result == null)
                return;

            mView.ClearComments();

            if (successOperationDelegate != null)
                successOperationDelegate(result);
        }

        void SaveShelveComment(string value)
        {
            // Saved under the PendingChangesView key for this workspace id, with the history
            // capped at the configured size.
            RecentCommentsSettings.SaveRecentComment(
                PlasticGuiConfig.GetConfigFile(), 
                "PendingChangesView",
                mWkInfo.Id,
                PlasticGuiConfig.Get().Configuration.CommentsHistorySize,
                value);
        }

        /// <summary>
        /// A configured choice other than Ask is returned without prompting.
        /// </summary>
        UndoBehavior UserWantsUndoChangesAfterShelve(System.Action dontAskAgainCheckBoxLinkClick)
        {
            // read the config
            if (PlasticGuiConfig.Get().Configuration.ShelvingUndoBehavior !=
                UndoBehavior.Ask)
            {
                return PlasticGuiConfig.Get().Configuration.ShelvingUndoBehavior;
            }

            return AskUserForUndoBehavior(dontAskAgainCheckBoxLinkClick);
        }

        /// <summary>
        /// The positive button means undo, the negative one keep. When the checkbox is ticked and a
        /// real choice was made, it is saved to configuration so later shelves skip the dialog; Ask
        /// is never saved.
        /// </summary>
        UndoBehavior AskUserForUndoBehavior(System.Action dontAskAgainCheckBoxLinkClick)
        {
            MultiLinkLabelData multiLinkLabelData = new MultiLinkLabelData(
                PlasticLocalization.GetString(PlasticLocalization.Name.DontAskMeAgainWithAction),
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveOptions),
                dontAskAgainCheckBoxLinkClick);

            bool bCheckBoxIsChecked;
            GuiMessage.GuiMessageResponseButton boxResult = GuiMessage.ShowQuestionWithCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoChangesAfterShelveRequest),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoChangesAfterShelveRequestMessage),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoChangesAfterShelve),
                null,
                PlasticLocalization.GetString(PlasticLocalization.Name.KeepChangesAfterShelve),
                multiLinkLabelData,
                out bCheckBoxIsChecked);

            UndoBehavior behavior = GetUndoBehavior(boxResult);

            if (!bCheckBoxIsChecked || behavior == UndoBehavior.Ask)
                return behavior;

            // save the config
            PlasticGuiConfig.Get().Configuration.ShelvingUndoBehavior = behavior;
            PlasticGuiConfig.Get().Save();

            return behavior;
        }

        /// <summary>
        /// Any response other than positive or negative maps to Ask, which the caller treats as
        /// cancel.
        /// </summary>
        UndoBehavior GetUndoBehavior(GuiMessage.GuiMessageResponseButton dialogResult)
        {
            switch (dialogResult)
            {
                case GuiMessage.GuiMessageResponseButton.Positive:
                    return UndoBehavior.UndoChanges;
                case GuiMessage.GuiMessageResponseButton.Negative:
                    return UndoBehavior.KeepChanges;
                default:
                    return UndoBehavior.Ask;
            }
        }

        /// <summary>
        /// Ask means prompt the user when read from configuration, and cancel when returned from
        /// the dialog.
        /// </summary>
        public enum UndoBehavior
        {
            Ask,
            UndoChanges,
            KeepChanges
        }

        readonly DependenciesHandler mDependenciesHandler;

        readonly IProgressControls mProgressControls;
        readonly WorkspaceInfo mWkInfo;
        readonly IWorkspaceWindow mWindow;
        readonly IPendingChangesView mView;
        readonly IViewSwitcher mSwitcher;
    }
}
