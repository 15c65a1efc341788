/*
 * Reply of the organizations email call, which carries only an optional error.
 */
using Newtonsoft.Json;

namespace PlasticGui.WebApi.Responses
{
    public class EmailResponse
    {
        [JsonProperty(PropertyName = "error")]
        public ErrorResponse.ErrorFields Error { get; set; }
    }
}
