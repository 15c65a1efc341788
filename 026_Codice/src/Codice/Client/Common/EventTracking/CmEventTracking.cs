/*
 * Decides at startup whether the client may track usage events, and if so sets up and starts a
 * background sender. It checks the edition, then the configuration, then the token, in that order.
 * Any failed check disables event storage and returns null instead of a scheduler. On success it
 * sets the static application and platform values that built events use, points event storage at
 * the application directory, and launches a scheduler that uploads through a REST client.
 */
using Codice.Client.BaseCommands.Update;
using Codice.LogWrapper;

using CodiceApp.EventTracking;
using CodiceApp.EventTracking.Plastic;

namespace Codice.Client.Common.EventTracking
{
    public static class CmEventTracking
    {
        public static EventSenderScheduler ConfigureForCm(
            ApplicationIdentifier application,
            EventPlatform platform
        )
        {
            if (!EditionToken.IsCloudEdition())
                return DisableEventTracking("Cloud Edition not detected.");

            if (ConfigurationChecker.NeedConfiguration())
                return DisableEventTracking("Client needs configuration.");

            string webApiTokenForCloudEditionUser =
                CmConnection.Get().BuildWebApiTokenForCloudEditionDefaultUser();

            // The token is only tested for presence here; the REST client asks for its own list of
            // tokens again on every upload.
            if (string.IsNullOrEmpty(webApiTokenForCloudEditionUser))
                return DisableEventTracking(
                    "Can't obtain a valid default token from client.conf file.");

            mLog.DebugFormat("Event tracking enabled for application '{0}'.", application);

            SimpleEventSenderRestApi restApi = new SimpleEventSenderRestApi();
            BuildEventModel.CurrentApplication = (short)application;
            BuildEvent.CurrentPlatform = platform;

            // Always store events in local client application directory.
            string projectDirectory = Codice.Utils.ApplicationLocation.GetAppPath();

            StoreEvent.SetEventStoragePath(projectDirectory);

            var eventSender =
                new EventSenderScheduler(
                    restApi,
                    new EventSender(),
                    projectDirectory,
                    SchedulerInterval.Get(true));

            eventSender.Launch();

            return eventSender;
        }

        /// <summary>
        /// Shared exit for every failed check: event storage is turned off before null is returned,
        /// so a null result always comes with storage disabled.
        /// </summary>
        static EventSenderScheduler DisableEventTracking(string reason)
        {
            StoreEvent.Disable();
            mLog.DebugFormat("Event tracking disabled. {0}", reason);
            return null;
        }

        static readonly ILog mLog = LogManager.GetLogger("EventTracking");
    }
}
