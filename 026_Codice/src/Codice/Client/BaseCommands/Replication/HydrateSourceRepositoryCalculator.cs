/*
 * Finds which repository a changeset or branch was replicated from, returned as a RepositorySpec
 * holding only a name and a server. For a changeset, it asks the spec server's replication handler
 * for the replication source recorded for that changeset id. If none is recorded, it falls back to
 * the replication logs of the changeset's branch. Any lookup that comes back empty yields null.
 */
using System.Collections;

using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Replication
{
    internal static class HydrateSourceRepositoryCalculator
    {
        /// <summary>
        /// Returns null for a null spec, an unresolved changeset, or a missing branch. It also
        /// returns null when the branch has no replication logs.
        /// </summary>
        internal static RepositorySpec GetChangesetSourceRepository(ChangesetSpec csSpec)
        {
            if (csSpec == null)
                return null;

            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(csSpec.repSpec);

            ChangesetInfo changesetInfo = new SpecResolver().ResolveChangesetSpec(csSpec);

            if (changesetInfo == null)
                return null;

            // The query covers a single changeset id, and only the first entry of the returned
            // list is used.
            IList replicationSource = CmConnection.Get().
                GetReplicationHandler(csSpec.repSpec.Server).GetReplicationSourcesForObjects(
                    repInfo.Id, new long[] { changesetInfo.Id });

            if (replicationSource != null
                && replicationSource.Count > 0
                && replicationSource[0] != null)
            {
                return BuildRepositorySpec((ReplicationSourceInfo)replicationSource[0]);
            }

            //Changeset was not introduced though replication, so it's not created as a changeset
            //in one of the replciation logs (since there is no changeset.

            //But it might have been picked up from another repository.

            BranchInfo branchInfo = CmConnection.Get().GetBranchHandler(csSpec.repSpec.Server).
                GetBranchInfo(repInfo.Id, changesetInfo.BranchId);

            if (branchInfo == null)
                return null;

            // The fallback searches by branch name in the changeset's own repository.
            return GetBranchSourceRepository(repInfo, branchInfo.BranchName);
        }

        internal static RepositorySpec GetBranchSourceRepository(BranchSpec brSpec)
        {
            if (brSpec == null)
                return null;

            return GetBranchSourceRepository(
                RepositorySpecResolverProvider.Get().GetRepInfo(brSpec.repSpec),
                brSpec.brName);
        }

        static RepositorySpec GetBranchSourceRepository(
             RepositoryInfo repInfo,
             string brName)
        {
            // Null or empty results mean the branch was never replicated.
            ReplicationLogEntryInfo[] sortedLogs = ReplicationQuerier.
                GetSortedReplicationLogsFromBranch(repInfo, brName);

            if (sortedLogs == null || sortedLogs.Length == 0)
                return null;

            // Element 0 is taken as the latest log, which depends on the ordering that
            // GetSortedReplicationLogsFromBranch returns.
            ReplicationLogEntryInfo lastReplicationLog = sortedLogs[0];

            return BuildRepositorySpec(lastReplicationLog.Source);
        }

        /// <summary>
        /// Only the repository name and server are copied from the source info.
        /// </summary>
        static RepositorySpec BuildRepositorySpec(
            ReplicationSourceInfo sourceInfo)
        {
            return new RepositorySpec()
            {
                Name = sourceInfo.RepositoryName,
                Server = sourceInfo.Server
            };
        }
    }
}
