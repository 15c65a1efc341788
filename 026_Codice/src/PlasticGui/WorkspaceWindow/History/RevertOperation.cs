/*
 * Reverts a workspace item to the content it had in a chosen changeset, after asking the user to
 * confirm. The revert runs on a worker; then progress is hidden, errors are shown, and on success
 * the incoming-changes updater and an optional callback run before the items, pending changes and
 * history views are refreshed.
 */
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using PlasticGui.WorkspaceWindow;

namespace PlasticGui.WorkspaceWindow.History
{
    public static class RevertOperation
    {
        public static void RevertToThisRevision(
            WorkspaceInfo wkInfo,
            IProgressControls progressControls,
            IWorkspaceWindow window,
            RepositorySpec repSpec,
            HistoryRevision revision,
            string path,
            NewIncomingChangesUpdater newIncomingChangesUpdater,
            System.Action endOperationDelegate)
        {
            // Builds the spec shown in the confirmation, for example "/src/a.txt#cs:15" for
            // changeset 15.
            string spec = path + "#cs:" + revision.ChangeSet;

            // Declining stops here, before usage is tracked or progress is shown.
            if (!UserConfirmsRevert(spec))
                return;

            TrackFeatureUseEvent.For(repSpec,
                "revert from file history");

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.RevertStart));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    Plastic.API.RevertToThisRevision(wkInfo, repSpec, revision, path);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Hidden before the error check so it is hidden on both outcomes.
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Both the updater and the callback are optional and are skipped when null;
                    // neither runs after an error.
                    if (newIncomingChangesUpdater != null)
                        newIncomingChangesUpdater.Update(System.DateTime.Now);

                    if (endOperationDelegate != null)
                        endOperationDelegate();

                    window.RefreshView(ViewType.ItemsView);
                    window.RefreshView(ViewType.PendingChangesView);
                    window.RefreshView(ViewType.HistoryView);
                });
        }

        static bool UserConfirmsRevert(string spec)
        {
            return GuiMessage.ShowYesNoQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmRevertTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmRevertMessage, spec));
        }
    }
}
