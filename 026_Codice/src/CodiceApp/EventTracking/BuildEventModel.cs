/*
 * Builds EventModel instances for usage events. Every event starts from version-2 defaults: a
 * fresh Guid, the current UTC time, the executing assembly's version string and the process-wide
 * CurrentApplication code. FromUse then overwrites the type, name and extra info.
 */
namespace CodiceApp.EventTracking
{
    public static class BuildEventModel
    {
        /// <summary>
        /// Stays -1 unless assigned before events are built.
        /// </summary>
        public static short CurrentApplication = -1;

        public static EventModel FromUse(
            short eventName,
            short eventType,
            string extraInfo)
        {
            EventModel result = BuildDefaultEvent();
            result.Type = eventType;
            result.Name = eventName;
            result.ExtraInfo = extraInfo;

            return result;
        }

        static EventModel BuildDefaultEvent()
        {
            return new EventModel
            {
                Version = 2,
                Guid = System.Guid.NewGuid(),
                Type = -1,
                Name = -1,
                Application = CurrentApplication,
                ExtraInfo = null,
                IsAchievement = false,
                Timestamp = System.DateTime.UtcNow,
                BuildNumber = ApplicationVersion.GetExecutingAssemblyVersionString()
            };
        }
    }
}
