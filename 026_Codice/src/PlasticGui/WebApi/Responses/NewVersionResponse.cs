/*
 * Describes the newest release after the client's current version: its version, date, name,
 * download and release-notes links, and how many versions behind the client is. It also holds
 * lists of new features and fixed bugs, with separate alpha lists. It has no Error field, so a
 * failed request or an empty reply gives a null object instead.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PlasticGui.WebApi.Responses
{
    public class NewVersionResponse
    {
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        /// <summary>
        /// Not nullable, so a reply without this field leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "releaseDate")]
        public DateTime ReleaseDate { get; set; }

        [JsonProperty(PropertyName = "versionsBehind")]
        public int VersionsBehind { get; set; }

        [JsonProperty(PropertyName = "releaseName")]
        public string ReleaseName { get; set; }

        [JsonProperty(PropertyName = "downloadLink")]
        public string DownloadLink { get; set; }

        [JsonProperty(PropertyName = "releaseNotesLink")]
        public string ReleaseNotesLink { get; set; }

        [JsonProperty(PropertyName = "newFeatures")]
        public List<string> NewFeatures { get; set; }

        [JsonProperty(PropertyName = "fixedBugs")]
        public List<string> FixedBugs { get; set; }

        [JsonProperty(PropertyName = "alphaNewFeatures")]
        public List<string> AlphaNewFeatures { get; set; }

        [JsonProperty(PropertyName = "alphaFixedBugs")]
        public List<string> AlphaFixedBugs { get; set; }
    }
}
