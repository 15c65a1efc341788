/*
 * Keeps a case-insensitive map from organization name to resolved CloudOrganizationRegion, seeded
 * from a list such as the one Store.FromFile reads, and rewrites it as indented JSON after each
 * add or actual removal. Lookups and removals use the server's OriginalUrl as the key, so a cached
 * region is found only when its OrganizationName equals that url, ignoring case. Every access,
 * including the file write, happens under the lock on mRegions, so two writers never interleave
 * their file contents.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;

namespace PlasticPipe.Client
{
    /// <summary>
    /// The regions already resolved, by organization (the server url asked for), kept in a JSON
    /// file so they survive restarts.
    /// </summary>
    public class CloudOrganizationRegionList
    {
        /// <summary>
        /// Null entries and entries without an OrganizationName are skipped. With duplicate names,
        /// the later entry wins.
        /// </summary>
        public CloudOrganizationRegionList(List<CloudOrganizationRegion> regions)
        {
            foreach (CloudOrganizationRegion region in regions)
            {
                if (region != null && region.OrganizationName != null)
                    mRegions[region.OrganizationName] = region;
            }
        }

        public bool TryResolveFromCache(PlasticServer server, out CloudOrganizationRegion region)
        {
            lock (mRegions)
                return mRegions.TryGetValue(server.OriginalUrl, out region);
        }

        /// <summary>
        /// This method replaces any entry with the same name and then rewrites the whole file. A
        /// null OrganizationName makes the dictionary indexer throw before anything is written.
        /// </summary>
        public void AddToCacheAndSaveToFile(string file, CloudOrganizationRegion region)
        {
            lock (mRegions)
            {
                mRegions[region.OrganizationName] = region;
                Store.ToFile(file, new List<CloudOrganizationRegion>(mRegions.Values));
            }
        }

        public void RemoveFromCacheAndSaveToFile(string file, PlasticServer server)
        {
            lock (mRegions)
            {
                // When nothing was removed, the file is left untouched.
                if (!mRegions.Remove(server.OriginalUrl))
                    return;

                Store.ToFile(file, new List<CloudOrganizationRegion>(mRegions.Values));
            }
        }

        public static class Store
        {
            /// <summary>
            /// A missing or unreadable file gives an empty list.
            /// </summary>
            public static List<CloudOrganizationRegion> FromFile(string file)
            {
                // Read errors and malformed JSON end in the catch, and a file holding the JSON
                // literal null deserializes to null. All of these give an empty list.
                try
                {
                    if (string.IsNullOrEmpty(file) || !File.Exists(file))
                        return new List<CloudOrganizationRegion>();

                    List<CloudOrganizationRegion> result =
                        JsonConvert.DeserializeObject<List<CloudOrganizationRegion>>(
                            File.ReadAllText(file));

                    return result ?? new List<CloudOrganizationRegion>();
                }
                catch (Exception)
                {
                    return new List<CloudOrganizationRegion>();
                }
            }

            internal static void ToFile(string file, List<CloudOrganizationRegion> regions)
            {
                // An empty path turns off persistence, so the cache still changes in memory only.
                // Exceptions from WriteAllText reach the caller after the in-memory change is
                // already made.
                if (string.IsNullOrEmpty(file))
                    return;

                File.WriteAllText(file, JsonConvert.SerializeObject(regions, Formatting.Indented));
            }
        }

        /// <summary>
        /// Example: "Org@cloud" and "ORG@CLOUD" share one entry.
        /// </summary>
        readonly Dictionary<string, CloudOrganizationRegion> mRegions =
            new Dictionary<string, CloudOrganizationRegion>(StringComparer.OrdinalIgnoreCase);
    }
}
