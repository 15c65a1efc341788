/*
 * Maps the cloud drives reply: an optional error and a list of drives, each with the owner email,
 * organization name and repository GUID.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PlasticGui.WebApi.Responses
{
    public class CloudDrivesResponse
    {
        /// <summary>
        /// Ignore leaves Error null when the reply has none and leaves it out of serialized output
        /// while it is null.
        /// </summary>
        [JsonProperty(PropertyName = "error", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ErrorResponse.ErrorFields Error { get; set; }

        [JsonProperty(PropertyName = "drives")]
        public List<CloudDrive> CloudDrives { get; set; }

        public class CloudDrive
        {
            [JsonProperty(PropertyName = "owner")]
            public string OwnerEmail;

            [JsonProperty(PropertyName = "organization")]
            public string OrganizationName;

            [JsonProperty(PropertyName = "repositoryGuid")]
            public Guid RepositoryGuid;
        }
    }
}
