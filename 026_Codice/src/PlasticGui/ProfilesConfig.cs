/*
 * Thin static front over the profile manager of the current CmConnection, which is fetched again
 * on each call. Edits, renames and deletions are followed by a Save so they reach persistent
 * storage. Setting a server's default, saving a temporary profile and changing the config file
 * path do not save here. Saving a new profile also drops its credentials from the connection.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;

using PlasticGui.Configuration.TeamEdition;

namespace PlasticGui
{
    public static class ProfilesConfig
    {
        public static void SetConfigFilePath(string file)
        {
            CmConnection.Get().GetProfileManager().SetConfigFilePath(file);
        }

        public static void Reset()
        {
            CmConnection.Get().GetProfileManager().Reset();
        }

        /// <summary>
        /// Builds a profile from the given values and stores it. Returns null when the manager
        /// reports that saving failed, otherwise the built profile. Credentials are removed in both
        /// cases, before the result is checked.
        /// </summary>
        internal static ServerProfile SaveProfile(
            string server,
            SEIDWorkingMode workingMode,
            string user,
            string password)
        {
            ServerProfile profile = ConfigurationActions.BuildProfile(
                server, workingMode,
                user, password);

            bool bIsSaved = SaveProfile(profile);

            // remove credentials from memory when they're not stored in persistence
            CmConnection.Get().RemoveCredentials(profile);

            if (!bIsSaved)
                return null;

            return profile;
        }

        internal static bool SaveProfile(ServerProfile profile)
        {
            return CmConnection.Get().GetProfileManager().SaveProfile(profile);
        }

        /// <summary>
        /// Deletes each profile by name, then writes once at the end, so an empty list still
        /// triggers a Save.
        /// </summary>
        internal static void DeleteProfiles(List<ServerProfile> profiles)
        {
            foreach (ServerProfile profile in profiles)
            {
                CmConnection.Get().GetProfileManager().DeleteProfile(profile.Name);
            }

            Save();
        }

        internal static ServerProfile[] GetPersistentProfiles()
        {
            return CmConnection.Get().GetProfileManager().GetPersistentProfiles();
        }

        public static void SetDefaultProfileForServer(string server, ServerProfile profile)
        {
            CmConnection.Get().GetProfileManager().SetDefaultProfileForServer(
                server, profile);
        }

        internal static IList<ServerProfile> GetProfilesForServer(string server)
        {
            return CmConnection.Get().GetProfileManager().GetProfilesForServer(server);
        }

        internal static void EditProfile(ServerProfile profile)
        {
            CmConnection.Get().GetProfileManager().EditProfile(profile);
            Save();
        }

        internal static void RenameProfile(ServerProfile profile, string newName)
        {
            CmConnection.Get().GetProfileManager().RenameProfile(profile, newName);
            Save();
        }

        internal static void SaveTemporaryProfile(ServerProfile profile)
        {
            CmConnection.Get().GetProfileManager().SaveTemporaryProfile(profile);
        }

        /// <summary>
        /// Persists the manager's current state; it is private so only the mutating methods above
        /// decide when to write.
        /// </summary>
        static void Save()
        {
            CmConnection.Get().GetProfileManager().Save();
        }
    }
}
