/*
 * Builds the topbar user entries for the server of the workspace's repository. There is one entry
 * per configured profile, holding the resolved user name, the profile, and whether that identity
 * is an admin on the server. When no profile exists, one is built from the client config. The list
 * is empty when the workspace has no repository spec.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.Home;

namespace PlasticGui.WorkspaceWindow.Topbar
{
    static class GetUsers
    {
        internal static List<UpdateWorkspaceInfoBar.UserInfo> ForWorkspaceInfo(
            WorkspaceInfo wkInfo, ClientConfigData clientConfig)
        {
            var result = new List<UpdateWorkspaceInfoBar.UserInfo>();

            UserNameResolver userNameResolver = new UserNameResolver();

            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);

            if (repSpec == null)
                return result;

            // Each profile gets its own SEID, user name lookup, and admin check.
            foreach (ServerProfile profile in GetServerProfileOrDefault(repSpec.Server, clientConfig))
            {
                SEID seid = Plastic.API.GetSeidFromProfile(profile);

                string user = userNameResolver.GetUserName(
                    profile.GetSEIDWorkingMode(),
                    profile.SecurityConfig);

                bool isAdmin = Plastic.API.IsAdmin(seid, profile.Server);

                result.Add(new UpdateWorkspaceInfoBar.UserInfo(user, profile, isAdmin));
            }

            return result;
        }

        static IEnumerable<ServerProfile> GetServerProfileOrDefault(
            string server, ClientConfigData clientConfig)
        {
            IList<ServerProfile> profiles =
                ProfilesConfig.GetProfilesForServer(server);

            // A null or empty profile list falls back to a single profile built from clientConfig.
            if (profiles != null && profiles.Count > 0)
                return profiles;

            return new List<ServerProfile>() {
                BuildWellKnownServerProfile.ForClientConfigData(
                    clientConfig) };
        }
    }
}
