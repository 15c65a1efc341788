/*
 * Reply of the organization name check: a validity flag matched by property name, plus an optional
 * error.
 */
using Newtonsoft.Json;

namespace PlasticGui.WebApi.Responses
{
    public class IsValidOrganizationNameResponse
    {
        [JsonProperty(PropertyName = "error")]
        public ErrorResponse.ErrorFields Error { get; set; }
        public bool IsValidOrganizationName { get; set; }
    }
}
