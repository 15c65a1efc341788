/*
 * Reverts one history item to a chosen revision after a yes/no confirmation. RevertToThisRevision
 * builds a path-plus-changeset spec for the question, records usage, runs the revert on a
 * background waiter, and on success calls the end callback before refreshing the explorer,
 * check-in and incoming-changes views. A failure hides progress and shows the exception without
 * calling the callback.
 */
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.WorkspaceWindow;


namespace GluonGui.WorkspaceWindow.Views.Details.History
{
    public static class RevertOperation
    {
        public static void RevertToThisRevision(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IProgressControls progressControls,
            HistoryDescriptor descriptor,
            HistoryRevision revision,
            System.Action endOperationDelegate)
        {
            // For a path "/src/a.c" and changeset 42 the spec shown to the user is
            // "/src/a.c#cs:42".
            string spec = string.Concat(
                descriptor.Path,
                "#cs:",
                revision.ChangeSet);

            // Declining returns before any usage tracking, progress display or revert.
            if (!UserConfirmsRevert(spec))
                return;

            TrackFeatureUseEvent.For(
                descriptor.RepSpec, "revert from file history");

            progressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.RevertStart));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    Plastic.API.RevertToThisRevision(
                        wkInfo,
                        descriptor.RepSpec,
                        revision,
                        descriptor.Path);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(
                            waiter.Exception);
                        return;
                    }

                    // The callback runs before the three view refreshes and only when the revert
                    // succeeded.
                    if (endOperationDelegate != null)
                        endOperationDelegate();

                    viewHost.RefreshView(ViewType.WorkspaceExplorerView);
                    viewHost.RefreshView(ViewType.CheckinView);
                    viewHost.RefreshView(ViewType.IncomingChangesView);
                });
        }

        /// <summary>
        /// Returns true only when the user answers yes to the question that names the spec.
        /// </summary>
        static bool UserConfirmsRevert(string spec)
        {
            return GuiMessage.ShowYesNoQuestion(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ConfirmRevertTitle),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ConfirmRevertMessage,
                    spec));
        }
    }
}
