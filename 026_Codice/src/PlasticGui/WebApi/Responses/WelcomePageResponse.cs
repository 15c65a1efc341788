/*
 * Json.NET-mapped response with the welcome page URL and the shared error fields.
 */
using PlasticGui.WebApi;

using Newtonsoft.Json;

namespace PlasticGui.WebApi.Responses
{
    public class WelcomePageResponse
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("error")]
        public ErrorResponse.ErrorFields Error { get; set; }
    }
}
