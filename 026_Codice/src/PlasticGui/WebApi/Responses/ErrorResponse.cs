/*
 * Generic error-only reply. ErrorFields is shared by the other response classes that carry an
 * error.
 */
using Newtonsoft.Json;

namespace PlasticGui.WebApi.Responses
{
    public class ErrorResponse
    {
        [JsonProperty(PropertyName = "error")]
        public ErrorFields Error { get; set; }

        /// <summary>
        /// No JsonProperty attributes, so Json.NET binds both properties by name, ignoring case.
        /// </summary>
        public class ErrorFields
        {
            public string ErrorCode { get; set; }
            public string Message { get; set; }
        }
    }
}
