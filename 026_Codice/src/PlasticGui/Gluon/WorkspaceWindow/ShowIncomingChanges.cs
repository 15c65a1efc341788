/*
 * Records a feature-use event for the workspace's repository, labelled as coming from the
 * notification, and then switches to the incoming changes view.
 */
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

namespace PlasticGui.Gluon.WorkspaceWindow
{
    public static class ShowIncomingChanges
    {
        public static void FromNotificationBar(
            WorkspaceInfo wkInfo,
            IGluonViewSwitcher switcher)
        {
            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(wkInfo),
                "incoming changes from notification");

            switcher.ShowIncomingChangesView();
        }
    }
}
