/*
 * Builds the organization details attached to tracked events: the organization name, a server type
 * and the resolved user name. FromRepSpec parses the spec's server string. A cloud server supplies
 * its organization directly. A local-only server under a cloud edition instead falls back to the
 * nested finder, which queries the repository's replication sources and lets
 * GetCloudServer.IfUnique choose a server. The user comes from the profile matching the server
 * string, or from the client's default profile. Each path that finds no organization logs at debug
 * level and returns null.
 */
using Codice.CM.WorkspaceServer;
using Codice.LogWrapper;
using PlasticPipe;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;
using Codice.CM.Common.Replication;
using CodiceApp.EventTracking;

namespace Codice.Client.BaseCommands.EventTracking
{
	public static class GetCloudOrganization
	{
		public static EventCloudOrganizationInfo FromRepSpec(RepositorySpec repSpec)
		{
			mLog.DebugFormat("Resolving cloud organization for rep '{0}'", repSpec);

			PlasticServer cloudServer =
				CmConnection.Get().GetBuildPlasticServer().FromString(repSpec.Server);

			// Cloud servers carry the organization in the parsed server, so no query is needed. An
			// empty organization still yields null rather than an info with a blank name.
			if (cloudServer.IsCloud)
			{
				if (string.IsNullOrEmpty(cloudServer.Organization))
				{
					mLog.DebugFormat("No cloud organization retrieved for rep '{0}'", repSpec);

					return null;
				}

				mLog.DebugFormat("Found organization '{0}'", cloudServer.Organization);

				return new EventCloudOrganizationInfo()
				{
					Name = cloudServer.Organization,
					ServerType = EventCloudOrganizationInfo.GetServerType(cloudServer.IsCloud),
					User = GetUser(repSpec.Server, CmConnection.Get().GetProfileManager())
				};
			}

			// A server that is not cloud gets the replication fallback only when both conditions
			// hold: the edition is cloud and the server is local-only. Otherwise the method
			// returns null.
			if (!EditionToken.IsCloudEdition() || !cloudServer.IsLocalOnly)
			{
				mLog.DebugFormat(
					"Rep '{0}' is not a local server. Organization can't be retrieved.",
					repSpec);
				return null;
			}

			mLog.Debug("Trying to get organization from replication sources");
			PlasticServer guessedFromReplSources =
				CloudServerReplicationSourceFinder.FromReplicationSources(
					repSpec, CmConnection.Get().GetBuildPlasticServer());

			if (guessedFromReplSources == null)
			{
				mLog.Debug("No server guessed from replication sources. Organization can't be retrieved.");
				return null;
			}

			mLog.DebugFormat("Guessed server '{0}' from replication sources", repSpec);

			if (string.IsNullOrEmpty(guessedFromReplSources.Organization))
			{
				mLog.DebugFormat("No cloud organization retrieved for rep '{0}'", guessedFromReplSources);

				return null;
			}

			mLog.DebugFormat("Found organization '{0}'", guessedFromReplSources.Organization);

			// Here the name comes from the guessed server. ServerType, however, is computed from
			// the local server's IsCloud flag, which was false at the check above. The user comes
			// from the profile of the original spec's server.
			return new EventCloudOrganizationInfo()
			{
				Name = guessedFromReplSources.Organization,
				ServerType = EventCloudOrganizationInfo.GetServerType(cloudServer.IsCloud),
				User = GetUser(repSpec.Server, CmConnection.Get().GetProfileManager())
			};
		}

		public static EventCloudOrganizationInfo FromOrganizationInfo(
			string organizationName, ServerProfile profile, bool isCloudServer)
		{
			return new EventCloudOrganizationInfo()
			{
				Name = organizationName,
				ServerType = EventCloudOrganizationInfo.GetServerType(isCloudServer),
				User = GetUserFromServerProfile(profile),
			};
		}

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
		/// A server with no profile of its own falls back to the default profile from ClientConfig.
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
				RepositorySpec repSpec,
				BuildPlasticServer buildPlasticServer)
			{
				string query = string.Format("find replicationsource on repository '{0}'", repSpec);

				mLog.DebugFormat("query: {0}", query);

				FindQueryCmdImpl findQueryCmd = new FindQueryCmdImpl();

				QueryResult result = findQueryCmd.FindQuery(query);
				// No result sets means no sources. Otherwise only the first result set is read.
				if (result == null || result.Result == null || result.Result.Length == 0)
					return null;

				List<string> cloudReplSources = new List<string>();
				// Sources with an empty server are dropped. Duplicates are kept, and the list is
				// passed on whole, even when it is empty.
				foreach (ReplicationSourceInfo replicatonSourceInfo in result.Result[0])
				{
					if (string.IsNullOrEmpty(replicatonSourceInfo.Server))
						continue;

					cloudReplSources.Add(replicatonSourceInfo.Server);
				}
				return GetCloudServer.IfUnique(cloudReplSources, buildPlasticServer);
			}
		}
	}
}
