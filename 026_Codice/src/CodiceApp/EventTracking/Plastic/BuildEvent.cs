/*
 * Builds usage events whose extra info is prefixed with the product, the platform and, when set,
 * the server type.
 */
namespace CodiceApp.EventTracking.Plastic
{
    public static class BuildEvent
    {
        public static volatile EventPlatform CurrentPlatform = EventPlatform.Windows;
        public static volatile string ServerType;

        public static EventModel FromUse(EventName eventName, string extraInfo)
        {
            string staticExtraInfo = GetStaticExtraInfo();

            // For example, platform Windows, ServerType "cloud" and extraInfo "x" give
            // "product=cloudedition:platform=Windows:server=cloud:x". With ServerType null or
            // empty, the server part is left out.
            staticExtraInfo = staticExtraInfo + ":" + extraInfo;

            return BuildEventModel.FromUse((short)eventName, (short)EventType.Use, staticExtraInfo);
        }

        static string GetStaticExtraInfo()
        {
            string extraInfo = "product=cloudedition" +
                ":platform=" + CurrentPlatform;

            if (string.IsNullOrEmpty(ServerType))
                return extraInfo;

            return extraInfo + ":server=" + ServerType;
        }
    }
}
