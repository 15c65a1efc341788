/*
 * Finds the latest replication source for a branch or repository and collects candidate source
 * servers. Replication logs come from the branch when one is given and it has entries, otherwise
 * from the whole repository. Their source servers come first in sourceServers, followed by the
 * profile servers, with duplicates that differ only in case left out.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Replication;

#endregion

namespace PlasticGui.WorkspaceWindow.Replication
{
    public static class ReplicationSourcesQuerier
    {
        public static ReplicationSourceInfo GetLatestReplicationSource(
            RepositorySpec repSpec, 
            BranchInfo branch,
            out string[] sourceServers)
        {
            ReplicationLogEntryInfo[] replicationLogEntryInfos = null;

            if (branch != null)
                replicationLogEntryInfos = Plastic.API.GetSortedReplicationLogsFromBranch(
                    repSpec, branch);
    
            if (replicationLogEntryInfos == null || replicationLogEntryInfos.Length == 0)
                replicationLogEntryInfos = Plastic.API.GetSortedReplicationLogsFromRepository(repSpec);

            List<string> allServers = new List<string>();

            foreach (ReplicationLogEntryInfo replicationLogEntryInfo in replicationLogEntryInfos)
            {
                AddToList(
                    replicationLogEntryInfo.Source.Server,
                    allServers);
            }

            string[] profileServers = 
                Codice.Client.Common.CmConnection.Get().GetProfileManager().GetProfileServers();

            foreach (string server in profileServers)
            {
                AddToList(server, allServers);
            }

            sourceServers = allServers.ToArray();
            // With no logs at all, the server list is still filled and null is returned.
            if (replicationLogEntryInfos.Length == 0)
                return null;
    
            // The source of the last entry, in the order the logs were returned, is taken as the
            // latest.
            return replicationLogEntryInfos[replicationLogEntryInfos.Length - 1].Source;
        }

        /// <summary>
        /// Adds server unless an entry equal to it ignoring case is already present, so of SRV and
        /// srv only the first is kept.
        /// </summary>
        static void AddToList(
            string server,
            List<string> existingServers)
        {
            foreach (string existingServer in existingServers)
            {
                if (string.Compare(server, existingServer,
                    StringComparison.InvariantCultureIgnoreCase) == 0)
                    return;
            }

            existingServers.Add(server);
        }
    }
}
