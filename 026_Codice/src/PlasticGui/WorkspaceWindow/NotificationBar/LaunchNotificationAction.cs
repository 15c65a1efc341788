/*
 * Handles a click on a notification bar action. The URL is always opened in the browser, and only
 * contact-support actions are also reported as a tracking event tagged with the cloud
 * organization.
 */
using CodiceApp.EventTracking;
using CodiceApp.EventTracking.Plastic;
using Codice.Client.Common;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.NotificationBar
{
    public class CloudServerInfo
    {
        public string CloudServer;
        public ServerProfile ServerProfile;
        public bool IsCloudServer;
    }

    public static class LaunchNotificationAction
    {
        public static void For(
            CloudServerInfo cloudServerInfo,
            string actionUrl,
            bool isContactSupportAction)
        {
            OpenBrowser.TryOpen(actionUrl);

            if (!isContactSupportAction)
                return;

            // Both values are passed as lambdas, leaving TrackEvent.Async to decide when to
            // resolve the organization and build the event.
            TrackEvent.Async(
                () => Codice.Client.Common.EventTracking.GetCloudOrganization.FromOrganizationInfo(
                    PlasticGui.Configuration.CloudEdition.CloudOrganizationName.GetFromCloudServer(
                        cloudServerInfo.CloudServer),
                    cloudServerInfo.ServerProfile,
                    cloudServerInfo.IsCloudServer),
                () => new EventWithExtraInfo(EventName.PlasticContactSupport, null));
        }
    }
}
