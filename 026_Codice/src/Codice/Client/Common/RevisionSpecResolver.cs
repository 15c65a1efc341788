/*
 * Builds revision spec strings from revision data and maps a revision in one repository to the
 * matching revision in another. The mapping goes in four steps: the local revision id, then its
 * object GUID from the local server's replication handler, then the object id for that GUID in the
 * remote repository, then that object's revision info from the remote server.
 */
using Codice.CM.Common;
using Codice.CM.Interfaces;

using System;

namespace Codice.Client.Common
{
    public class RevisionSpecResolver
    {
        public string GetRevisionSpec(RevisionInfo info)
        {
            if (info == null)
                return string.Empty;

            // Negative changeset numbers become "sh:" specs with the sign dropped, e.g. -3 gives
            // "sh:3", while 7 gives "cs:7".
            if (info.Changeset < 0)
                return "sh:" + (-info.Changeset);

            return "cs:" + info.Changeset;
        }

        public static string GetRevSpecBasedOnId(RepositorySpec repSpec, long id)
        {
            // E.g. id 42, repository "main" and server "host:8087" give
            // "rev:revid:42@rep:main@host:8087".
            return "rev:revid:" + id + "@rep:" + repSpec.Name + "@" + repSpec.Server;
        }

        public static string GetRevSpecBasedOnId(
            RepositorySpec repSpec, RevisionInfo revInfo)
        {
            return GetRevSpecBasedOnId(repSpec, GetRevisionId(revInfo));
        }

        public RevisionInfo GetRemoteRevInfo(
            RepositorySpec localRepSpec,
            RepositorySpec remoteRepSpec,
            RevisionInfo localRevInfo)
        {
            long uLocalRevId = GetRevisionId(localRevInfo);

            IReplicationHandler localReplication =
                CmConnection.Get().GetReplicationHandler(localRepSpec.Server);

            Guid uObjGuid = localReplication.GetObjectGuid(
                localRevInfo.RepId, uLocalRevId);

            SpecResolver specResolver = new SpecResolver();
            RepositoryInfo remoteRepInfo = specResolver.GetRepInfo(remoteRepSpec);

            IReplicationHandler remoteReplication =
                CmConnection.Get().GetReplicationHandler(remoteRepSpec.Server);

            long uRemoteObjId = remoteReplication.GetObjectId(
                remoteRepInfo.Id,
                uObjGuid);

            IItemHandler remoteItemHandler =
                CmConnection.Get().GetItemHandler(remoteRepSpec.Server);

            RevisionInfo remoteRevInfo = remoteItemHandler.GetRevisionInfo(
                remoteRepInfo.Id, uRemoteObjId);

            return remoteRevInfo;
        }

        static long GetRevisionId(RevisionInfo revInfo)
        {
            // When Id is -1, ParentId is used in its place, both for spec strings and for the GUID
            // lookup in GetRemoteRevInfo.
            if (revInfo.Id != -1)
                return revInfo.Id;

            return revInfo.ParentId;
        }
    }
}
