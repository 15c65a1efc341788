/*
 * Builds an EventCloudOrganizationInfo for event tracking from the default client profile, from an
 * account's first profile, or from given strings. Every result carries the cloud edition server
 * type. The organization name comes from GetOrganizationName: a configured default cloud server is
 * used as it is, otherwise the profile's server is used with CloudServer.AtCloudAlias removed, and
 * an empty string results when neither is set.
 */
using CodiceApp.EventTracking;
using Codice.CM.Common;
using Codice.Client.Common;
using GetOrganizationNameFromProfiles = Codice.Client.Common.EventTracking.GetCloudOrganization;
using System.Linq;
using PlasticGui.WorkspaceWindow.Home;
using AccountServerProfile = Codice.Client.Common.ServerProfile;

namespace PlasticGui.EventTracking
{
    public static class GetEventCloudOrganization
    {
        public static EventCloudOrganizationInfo Default()
        {
            // The default profile is dereferenced below without a null check, so a default profile
            // must exist.
            AccountServerProfile defaultProfileToDisplay = ClientConfig.Get().GetDefaultProfile();
            string defaultCloudServer = PlasticGuiConfig.Get().Configuration.DefaultCloudServer;

            string organizationName = GetOrganizationName(
                defaultCloudServer, defaultProfileToDisplay.Server);

            return new EventCloudOrganizationInfo
            {
                Name = organizationName,
                User = GetOrganizationNameFromProfiles.GetUserFromServerProfile(defaultProfileToDisplay),
                ServerType = EventCloudOrganizationInfo.GetServerType(isCloudEdition: true)
            };
        }

        public static EventCloudOrganizationInfo FromAccount(UserAccount account)
        {
            if (account == null)
                return null;

            // Only the account's first profile is used; an account with no profiles gives null,
            // the same as a null account.
            AccountServerProfile profileToDisplay = account.Profiles.FirstOrDefault();

            if (profileToDisplay == null)
                return null;

            string defaultCloudServer = PlasticGuiConfig.Get().Configuration.DefaultCloudServer;

            string organizationName = GetOrganizationName(
                defaultCloudServer, profileToDisplay.Server);

            return new EventCloudOrganizationInfo
            {
                Name = organizationName,
                User = GetOrganizationNameFromProfiles.GetUserFromServerProfile(profileToDisplay),
                ServerType = EventCloudOrganizationInfo.GetServerType(isCloudEdition: true)
            };
        }

        /// <summary>
        /// The organization is always stripped of the alias here, and the configured default cloud
        /// server is not consulted.
        /// </summary>
        internal static EventCloudOrganizationInfo FromData(
            string user, string organization)
        {
            return new EventCloudOrganizationInfo
            {
                Name = GetOrganizationName(organization),
                User = user,
                ServerType = EventCloudOrganizationInfo.GetServerType(isCloudEdition: true)
            };
        }

        static string GetOrganizationName(string defaultCloudServer, string profileServer)
        {
            // A non-empty configured default wins and is returned without removing the alias.
            if (!string.IsNullOrEmpty(defaultCloudServer))
                return defaultCloudServer;

            if (!string.IsNullOrEmpty(profileServer))
                return GetOrganizationName(profileServer);

            return string.Empty;
        }

        static string GetOrganizationName(string serverName)
        {
            // Replace removes every occurrence of the alias, and a null serverName throws
            // NullReferenceException.
            return serverName.Replace(CloudServer.AtCloudAlias, string.Empty);
        }
    }
}
