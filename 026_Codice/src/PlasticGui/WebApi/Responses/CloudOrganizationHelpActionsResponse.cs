/*
 * Maps the organization help actions reply: a contact action and a subscription action, each a
 * message with a button that has a caption and a URL, plus an error field.
 */
using Newtonsoft.Json;

namespace PlasticGui.WebApi.Responses
{
    public class CloudOrganizationHelpActionsResponse
    {
        [JsonProperty(PropertyName = "contact")]
        public Action Contact { get; set; }

        [JsonProperty(PropertyName = "subscription")]
        public Action Subscription { get; set; }

        /// <summary>
        /// Set by the server, or filled by the client with ErrorCode "ClientError" when the request
        /// throws.
        /// </summary>
        [JsonProperty(PropertyName = "error")]
        public ErrorResponse.ErrorFields Error { get; set; }

        public class Action
        {
            [JsonProperty(PropertyName = "message")]
            public string Message { get; set; }

            [JsonProperty(PropertyName = "button")]
            public ActionButton Button { get; set; }
        }

        public class ActionButton
        {
            [JsonProperty(PropertyName = "caption")]
            public string Caption { get; set; }

            [JsonProperty(PropertyName = "url")]
            public string Url { get; set; }
        }
    }
}
