/*
 * Strips a known cloud alias suffix from a server name to get the organization name. Null or empty
 * input comes back unchanged, and a name that ends in no alias gives null.
 */
using System;

using Codice.CM.Common;

namespace PlasticGui.Configuration.CloudEdition
{
    public static class CloudOrganizationName
    {
        public static string GetFromCloudServer(string cloudServer)
        {
            if (string.IsNullOrEmpty(cloudServer))
                return cloudServer;

            foreach (string aliasDotNumber in CloudServer.Aliases)
            {
                if (!cloudServer.EndsWith(aliasDotNumber))
                    continue;

                // Removes the alias plus the one character before it. For example, a 12-character
                // name that ends in a 5-character alias keeps its first 6 characters.
                return cloudServer.Substring(
                    0, cloudServer.Length - aliasDotNumber.Length - 1);
            }

            return null;
        }
    }
}
