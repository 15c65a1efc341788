/*
 * Json.NET-mapped response listing organizations and whether one can be created. The
 * "organizations" key fills the CloudServers property.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace PlasticGui.WebApi.Responses
{
    public class OrganizationsResponse
    {
        [JsonProperty("error")]
        public ErrorResponse.ErrorFields Error { get; set; }

        [JsonProperty("organizations")]
        public List<string> CloudServers { get; set; }

        [JsonProperty("canCreateAnOrganization")]
        public bool CanCreateAnOrganization { get; set; }
    }
}
