/*
 * Json.NET-mapped response listing sign-in providers, each with a URL action, a kind and a display
 * name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PlasticGui.WebApi.Responses
{
    public class SsoProvidersResponse
    {
        [JsonProperty("error")]
        public ErrorResponse.ErrorFields Error { get; set; }

        [JsonProperty("Providers")]
        public List<SsoProvider> SSOProviders { get; set; }
    }

    public class SsoProvider
    {
        public enum KnownType
        {
            Email = 0,
            UnityId = 1,
            Google = 2,
            SSO = 3
        };

        public const string UNITY_URL_ACTION = "unityid";
        public const string GOOGLE_URL_ACTION = "google";


        [JsonProperty("urlAction")]
        public string UrlAction { get; set; }

        /// <summary>
        /// With default Json.NET enum handling, a JSON number such as 2 maps to Google.
        /// </summary>
        [JsonProperty("Type")]
        public KnownType Type { get; set; }

        [JsonProperty("DisplayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// With no parameterless constructor, Json.NET binds urlAction and type by parameter name
        /// and then sets DisplayName through its setter.
        /// </summary>
        public SsoProvider(string urlAction, KnownType type)
        {
            UrlAction = urlAction;
            Type = type;
        }
    }
}
