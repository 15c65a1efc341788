/*
 * Records a cloud usage event off the calling thread. Async returns at once if storing is disabled
 * or either delegate is null; otherwise it queues DoTrackEvent with both delegates, which are
 * called only on the worker thread. The worker drops the event when there is no organization or
 * the organization's name is empty. Otherwise it prefixes the event's extra info with server,
 * organization and user, and stores the event synchronously. Any exception, including one thrown
 * by the delegates, is logged and swallowed.
 */
using System;

using Codice.Client.Common.Threading;
using Codice.LogWrapper;
using Codice.Utils;

namespace CodiceApp.EventTracking.Plastic
{
    public class EventWithExtraInfo
    {
        public readonly EventName EventName;
        public readonly string ExtraInfo;

        public EventWithExtraInfo(EventName eventName, string extraInfo)
        {
            EventName = eventName;
            ExtraInfo = extraInfo;
        }
    }

    public static class TrackEvent
    {
        public delegate T Func<T>();

        public static void Async(
            Func<EventCloudOrganizationInfo> GetCloudOrganization,
            Func<EventWithExtraInfo> GetEvent)
        {
            if (StoreEvent.IsDisabled)
                return;

            if (GetCloudOrganization == null || GetEvent == null)
                return;

            // With PlasticThreadPool.IsUnitTesting set, the whole event is built and stored before
            // Async returns.
            PlasticThreadPool.Run(DoTrackEvent, new EventState {
                GetCloudOrganization = GetCloudOrganization,
                GetEvent = GetEvent
            });
        }


        static void DoTrackEvent(object state)
        {
            try {
                EventState eventState = (EventState)state;
                EventCloudOrganizationInfo cloudOrganization = eventState.GetCloudOrganization();

                if (cloudOrganization == null || string.IsNullOrEmpty(cloudOrganization.Name))
                    return;

                EventWithExtraInfo eventWithExtraInfo = eventState.GetEvent();

                // For example, server "cloud", organization "org1", user "u1" and extra "x" give
                // "server=cloud:organization=org1:user=u1:x", before BuildEvent adds its own
                // prefix.
                string extraInfo = string.Format(
                    "server={0}:organization={1}:user={2}:{3}",
                    cloudOrganization.ServerType, cloudOrganization.Name,
                    cloudOrganization.User, eventWithExtraInfo.ExtraInfo
                );

                StoreEvent.Sync(
                    BuildEvent.FromUse(eventWithExtraInfo.EventName, extraInfo));
            }
            catch (Exception ex) {
                mLog.ErrorFormat("Event tracking failed: {0}", ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }
        }

        class EventState {
            internal Func<EventCloudOrganizationInfo> GetCloudOrganization;
            internal Func<EventWithExtraInfo> GetEvent;
        }

        static readonly ILog mLog = LogManager.GetLogger("TrackEvent");
    }
}
