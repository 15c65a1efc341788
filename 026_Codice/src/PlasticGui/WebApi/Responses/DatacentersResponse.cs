/*
 * Maps the datacenter list reply, with an optional error.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PlasticGui.WebApi.Responses
{
    public class DatacentersResponse
    {
        [JsonProperty(PropertyName = "error")]
        public ErrorResponse.ErrorFields Error { get; set; }

        /// <summary>
        /// Without JsonProperty, Json.NET matches this property and the next by name, ignoring
        /// case.
        /// </summary>
        public List<string> Datacenters { get; set; }
        public int DefaultDatacenter { get; set; }
    }
}
