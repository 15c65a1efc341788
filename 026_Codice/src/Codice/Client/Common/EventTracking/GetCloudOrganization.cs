/*
 * Works out which cloud organization, server type and user an event should be tagged with,
 * starting either from a repository spec or from known organization details. A cloud server yields
 * its organization directly. A local-only server under the cloud edition falls back to the
 * repository's replication sources, which must all point to one and the same cloud server. Every
 * path that cannot settle on an organization returns null, and errors while reading replication
 * sources are logged and turned into null rather than thrown. The user name comes from the
 * server's profile, or from the default client profile when no profile matches.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.LogWrapper;
using PlasticPipe;

using CodiceApp.EventTracking;
using CodiceApp.EventTracking.Plastic;

namespace Codice.Client.Common.EventTracking
{
    public static class GetCloudOrganization
    {
        public static EventCloudOrganizationInfo FromRepSpec(RepositorySpec repSpec)
        {
            mLog.DebugFormat("Resolving cloud organization for rep '{0}'", repSpec);

            PlasticServer server = CmConnection.Get().
                GetBuildPlasticServer().
                FromString(repSpec.Server);

            // For a cloud server the organization is read straight from the parsed server, and an
            // empty organization means no info is returned at all.
            if (server.IsCloud)
            {
                if (string.IsNullOrEmpty(server.Organization))
                {
                    mLog.DebugFormat("No cloud organization retrieved for rep '{0}'", repSpec);
                    return null;
                }

                mLog.DebugFormat("Found organization '{0}'", server.Organization);

                return new EventCloudOrganizationInfo()
                {
                    Name = server.Organization,
                    ServerType = EventCloudOrganizationInfo.GetServerType(server.IsCloud),
                    User = GetUser(repSpec.Server, CmConnection.Get().GetProfileManager())
                };
            }

            // Only a local-only server under the cloud edition goes on to the replication-source
            // fallback; every other non-cloud server stops here.
            if (!EditionToken.IsCloudEdition() || !server.IsLocalOnly)
            {
                mLog.DebugFormat(
                    "Rep '{0}' is not a local server. Organization can't be retrieved.",
                    repSpec);

                return null;
            }

            mLog.Debug("Trying to get organization from replication sources");

            // Yields null when the repository has no replication sources, when the sources
            // disagree, when the first one is not a valid cloud server, or when the lookup throws.
            PlasticServer serverFromReplSource = CloudServerReplicationSourceFinder.FromReplicationSources(
                repSpec, CmConnection.Get().GetBuildPlasticServer());

            if (serverFromReplSource == null)
            {
                mLog.Debug("No server guessed from replication sources. Organization can't be retrieved.");
                return null;
            }

            mLog.DebugFormat("Guessed server '{0}' from replication sources", repSpec);

            if (string.IsNullOrEmpty(serverFromReplSource.Organization))
            {
                mLog.DebugFormat("No cloud organization retrieved for rep '{0}'", serverFromReplSource);
                return null;
            }

            mLog.DebugFormat("Found organization '{0}'", serverFromReplSource.Organization);

            // The organization comes from the server found through replication sources, while the
            // user is still resolved from the profile of the repository's own server.
            return new EventCloudOrganizationInfo()
            {
                Name = serverFromReplSource.Organization,
                ServerType = EventCloudOrganizationInfo.GetServerType(server.IsCloud),
                User = GetUser(repSpec.Server, CmConnection.Get().GetProfileManager())
            };
        }

        public static EventCloudOrganizationInfo FromOrganizationInfo(
            string organizationName, ServerProfile profile, bool isCloudServer)
        {
            return new EventCloudOrganizationInfo() {
                Name = organizationName,
                ServerType = EventCloudOrganizationInfo.GetServerType(isCloudServer),
                User = GetUserFromServerProfile(profile)
            };
        }

        /// <summary>
        /// Converts the profile's stored working mode to its enum form, and the resolver derives
        /// the user name from that mode and the profile's security settings.
        /// </summary>
        public static string GetUserFromServerProfile(ServerProfile profile)
        {
            return new UserNameResolver().GetUserName(
                SEIDWorkingModeConverter.GetEnumWorkingMode(profile.WorkingMode),
                profile.SecurityConfig);
        }

        static string GetUser(string server, ProfileManager profileManager)
        {
            return GetUserFromServerProfile(GetProfile(server, profileManager));
        }

        /// <summary>
        /// Prefers the profile registered for this exact server and falls back to the client-wide
        /// default profile when none is registered.
        /// </summary>
        static ServerProfile GetProfile(string server, ProfileManager profileManager)
        {
            ServerProfile profile = profileManager.GetProfileForServer(server);
            if (profile != null)
                return profile;

            return ClientConfig.Get().GetDefaultProfile();
        }

        static readonly ILog mLog = LogManager.GetLogger("GetCloudOrganization");

        public class CloudServerReplicationSourceFinder
        {
            internal static PlasticServer FromReplicationSources(
                RepositorySpec repSpec, BuildPlasticServer buildPlasticServer)
            {
                try
                {
                    RepositoryInfo repObj =
                        RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

                    Query query = new Query();
                    query.ObjectType = EnumQueryObjectType.ReplicationSource;

                    Codice.CM.Interfaces.IItemHandler itemHandler =
                        CmConnection.Get().GetItemHandler(repSpec.Server);

                    // The query result is cast to a non-generic list; a result that is not a list
                    // becomes null and, like an empty list, means there are no sources.
                    System.Collections.IList replSourceList =
                        itemHandler.ExecuteSimpleQuery(repObj.Id, query)
                            as System.Collections.IList;

                    if (replSourceList == null ||
                        replSourceList.Count == 0)
                        return null;

                    List<string> replSourceServers = new List<string>();

                    foreach (ReplicationSourceInfo replSource in replSourceList)
                    {
                        // Entries with no server are skipped, so only named sources take part in
                        // the uniqueness check.
                        if (string.IsNullOrEmpty(replSource.Server))
                            continue;
                        replSourceServers.Add(replSource.Server);
                    }

                    return GetCloudServer.IfUnique(
                        replSourceServers,
                        buildPlasticServer);
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat(
                        "Cannot get replication source for event trackin. Error:{0}",
                        ex.Message);

                    mLog.DebugFormat(
                        "Stack trace:{0}{1}",
                        Environment.NewLine,
                        ex.StackTrace);

                    return null;
                }
            }
        }
    }

    public static class GetCloudServer
    {
        /// <summary>
        /// The first entry sets the candidate, which must parse to a valid cloud server; every
        /// entry, including the first again, must then equal it. For example, three sources where
        /// the third resolves to a different server give null, and so does a single source that is
        /// not a cloud server.
        /// </summary>
        public static PlasticServer IfUnique(
            List<string> replSourceServers,
            BuildPlasticServer buildPlasticServer)
        {
            if (replSourceServers == null || replSourceServers.Count == 0)
                return null;

            string server = replSourceServers[0];
            PlasticServer plasticServer = buildPlasticServer.FromString(server);

            if (plasticServer == PlasticServer.Invalid || !plasticServer.IsCloud)
                return null;

            foreach (string replSourceItem in replSourceServers)
            {
                if (!plasticServer.EqualsTo(buildPlasticServer.FromString(replSourceItem)))
                {
                    return null;
                }
            }

            return plasticServer;
        }
    }
}
