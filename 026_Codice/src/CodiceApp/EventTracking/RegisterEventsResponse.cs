/*
 * Response to an event registration call, with counts of registered, discarded and failed items.
 * Error casts ErrorCodeValue without checking it, so a value such as 7 yields an unnamed
 * ErrorCode; JsonIgnore keeps Error out of the JSON.
 */
using Newtonsoft.Json;

namespace CodiceApp.EventTracking
{
    public class RegisterEventsResponse
    {
        public int ErrorCodeValue { get; set; }
        [JsonIgnore]
        public ErrorCode Error { get { return (ErrorCode) ErrorCodeValue; } }

        public string Message { get; set; }
        public int RegisteredEvents { get; set; }
        public int DiscardedEvents { get; set; }
        public int RegisteredAchievements { get; set; }
        public int DiscardedAchievements { get; set; }
        public int FailedEvents { get; set; }

        public enum ErrorCode
        {
            Ok = 0,
            ClientError = 1,
            InvalidSessionToken = 2,
            ApiError = 3
        }
    }
}
