/*
 * Maps the running platform to EventPlatform, checking Windows first, then Mac, and reporting
 * every other platform as Linux.
 */
using Codice.Utils;

namespace CodiceApp.EventTracking
{
    public static class IdentifyEventPlatform
    {
        public static EventPlatform Get()
        {
            if (PlatformIdentifier.IsWindows())
                return EventPlatform.Windows;

            if (PlatformIdentifier.IsMac())
                return EventPlatform.Mac;

            return EventPlatform.Linux;
        }
    }
}
