/*
 * Turns on event tracking only for the cloud edition; any other edition disables event storage and
 * gets null, which callers must handle. When enabled, it sets the static application and platform
 * used when events are built, stores events under the application path, and creates a scheduler
 * whose interval depends on whether configuration is still needed. It then launches the scheduler
 * and returns it.
 */
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;

using CodiceApp.EventTracking;
using static CodiceApp.EventTracking.EventSender;
using CodiceApp.EventTracking.Plastic;
using Codice.Utils;
using Codice.LogWrapper;

namespace PlasticGui.EventTracking
{
    public static class EventTracking
    {
        public static EventSenderScheduler Configure(
            IRestApi restApi, ApplicationIdentifier application, EventPlatform platform)
        {
            if(!EditionToken.IsCloudEdition())
            {
                StoreEvent.Disable();
                mLog.Debug("Event tracking disabled.");
                return null;
            }

            mLog.Debug("Event tracking enabled.");

            // These statics are set before the scheduler is created and launched, and the events
            // it handles depend on them.
            BuildEventModel.CurrentApplication = (short)application;
            BuildEvent.CurrentPlatform = platform;

            string appPath = ApplicationLocation.GetAppPath();

            StoreEvent.SetEventStoragePath(appPath);

            // The check is done once, and its negation selects the interval passed to
            // SchedulerInterval.Get.
            bool bNeedsConfiguration = ConfigurationChecker.NeedConfiguration();

            var eventSender = new EventSenderScheduler(
                restApi,
                new EventSender(),
                appPath,
                SchedulerInterval.Get(!bNeedsConfiguration));

            if (bNeedsConfiguration)
            {
                eventSender.Launch();
                return eventSender;
            }

            eventSender.Launch();
            return eventSender;
        }

        static readonly ILog mLog = LogManager.GetLogger("EventTracking");
    }
}
