/*
 * Builds one trigger-variable string from pending merge links, pairing every link with the same
 * repository name and server passed in by the caller.
 */
using System.Collections.Generic;

using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Triggers
{
    /// <summary>
    /// Writes pending merge links for trigger variables: "type:cs:source@repository@server"
    /// for each link, separated by ";".
    /// </summary>
    internal static class PendingMergeLinkStringSerializer
    {
        internal static string ConvertMergeLinksToString(
            PendingMergeLink[] links, string repName, string server)
        {
            List<string> result = new List<string>();

            foreach (PendingMergeLink link in links)
            {
                // For source changeset 12, repository "main" and server "host:8087", this gives
                // "<merge type>:cs:12@main@host:8087".
                result.Add(string.Format("{0}:cs:{1}@{2}@{3}",
                    link.MergeType, link.SourceChangesetId, repName, server));
            }

            // An empty links array yields an empty string.
            return string.Join(";", result.ToArray());
        }
    }
}
