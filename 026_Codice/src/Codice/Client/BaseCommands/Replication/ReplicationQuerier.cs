/*
 * Reads the replication log entries of a repository, either all of them or only those for a named
 * branch. It runs a find query through BaseCommandsImpl, copies the first result set and returns
 * it sorted oldest first by UTC timestamp. A missing or empty result yields an empty array rather
 * than null.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Replication;

namespace Codice.Client.BaseCommands.Replication
{
    public static class ReplicationQuerier
    {
        public static ReplicationLogEntryInfo[] GetSortedReplicationLogsFromRepository(RepositoryInfo repInfo)
        {
            QueryResult queryResult = new BaseCommandsImpl().FindQuery(
                repInfo, QUERY_ALL_REPLICATION);

            return ProcessQueryResult(queryResult);
        }

        public static ReplicationLogEntryInfo[] GetSortedReplicationLogsFromBranch(
            RepositoryInfo repInfo, string branchName)
        {
            // The branch name is placed as-is inside the single quotes of the where clause.
            string query = string.Format(QUERY_BRANCH_REPLICATION, branchName);

            QueryResult queryResult = new BaseCommandsImpl().FindQuery(repInfo, query);

            return ProcessQueryResult(queryResult);
        }

        static ReplicationLogEntryInfo[] ProcessQueryResult(QueryResult queryResult)
        {
            // Only the first result set is read; any further sets are ignored.
            if (queryResult.Result == null ||
                queryResult.Result.Length == 0)
                return new ReplicationLogEntryInfo[0];

            List<ReplicationLogEntryInfo> entryList = 
                new List<ReplicationLogEntryInfo>(queryResult.Result[0].Count);

            foreach (ReplicationLogEntryInfo entry in queryResult.Result[0])
                entryList.Add(entry);

            entryList.Sort(new ReplicationLogEntryDateComparer());

            return entryList.ToArray();
        }

        /// <summary>
        /// Orders by UtcTimeStamp ascending, so the earliest replication comes first. List.Sort is
        /// not stable, so the order of entries with equal timestamps is not fixed.
        /// </summary>
        class ReplicationLogEntryDateComparer : IComparer<ReplicationLogEntryInfo>
        {
            public int Compare(ReplicationLogEntryInfo x, ReplicationLogEntryInfo y)
            {
                return DateTime.Compare(x.UtcTimeStamp, y.UtcTimeStamp);
            }
        }

        const string QUERY_ALL_REPLICATION = "find replicationlog";
        const string QUERY_BRANCH_REPLICATION = "find replicationlog where branch='{0}'";
    }
}
