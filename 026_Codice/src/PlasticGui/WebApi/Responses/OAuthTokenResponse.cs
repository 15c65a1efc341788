/*
 * Json.NET-mapped response with access and refresh tokens and the user. The error key is read into
 * the shared ErrorResponse.ErrorFields shape.
 */
using PlasticGui.WebApi.Responses;
using Newtonsoft.Json;

namespace PlasticGui.WebApi.Responses
{
    public class OAuthTokenResponse
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("error")]
        public ErrorResponse.ErrorFields Error { get; set; }
    }
}
