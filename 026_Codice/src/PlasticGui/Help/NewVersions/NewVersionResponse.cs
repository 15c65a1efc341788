/*
 * Maps a JSON reply about a newer release onto properties through Json.NET, with each property
 * bound by its JsonProperty attribute to a camel-case key rather than to its own name.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace PlasticGui.Help.NewVersions
{
    public class NewVersionResponse
    {
        [JsonProperty("version")]
        public string Version { get; set; }
        /// <summary>
        /// Json.NET converts the releaseDate text into a DateTime during deserialization.
        /// </summary>
        [JsonProperty("releaseDate")]
        public DateTime ReleaseDate { get; set; }
        [JsonProperty("versionsBehind")]
        public int VersionsBehind { get; set; }
        [JsonProperty("releaseName")]
        public string ReleaseName { get; set; }
        [JsonProperty("downloadLink")]
        public string DownloadLink { get; set; }
        [JsonProperty("releaseNotesLink")]
        public string ReleaseNotesLink { get; set; }

        /// <summary>
        /// These lists have no initializer, so they stay null when their key is missing from the
        /// JSON.
        /// </summary>
        [JsonProperty("newFeatures")]
        public List<string> NewFeatures { get; set; } 
        [JsonProperty("fixedBugs")]
        public List<string> FixedBugs { get; set; } 

        /// <summary>
        /// Alpha features and bug fixes arrive under keys separate from newFeatures and fixedBugs.
        /// </summary>
        [JsonProperty("alphaNewFeatures")]
        public List<string> AlphaNewFeatures { get; set; } 
        [JsonProperty("alphaFixedBugs")]
        public List<string> AlphaFixedBugs { get; set; }
    }
}
