/*
 * Test helpers that compare the persisted server profiles against expected ones. Profiles are
 * matched by AreEqual, which looks at server, working mode and security configuration but not at
 * name. ProfilesAre requires equal counts and that every expected profile matches some stored one.
 */
using Codice.Client.Common;

namespace PlasticGui
{
    public static class TestProfilesConfig
    {
        public static bool ProfilesAre(params ServerProfile[] expectedProfiles)
        {
            ServerProfile[] profiles = ProfilesConfig.GetPersistentProfiles();

            if (profiles.Length != expectedProfiles.Length)
                return false;

            foreach (ServerProfile profile in expectedProfiles)
            {
                if (!ProfileExists(profile, profiles))
                    return false;
            }

            return true;
        }

        public static bool ProfileIsDefault(ServerProfile profileToCheck)
        {
            ServerProfile[] profiles = ProfilesConfig.GetPersistentProfiles();

            foreach (ServerProfile profile in profiles)
            {
                // The first stored profile that matches decides the answer; if none matches, the
                // result is false.
                if (AreEqual(profile, profileToCheck))
                    return profile.IsDefault;
            }

            return false;
        }

        public static bool AreEqual(ServerProfile first, ServerProfile second)
        {
            if (!first.Server.Equals(second.Server)) return false;
            if (!first.WorkingMode.Equals(second.WorkingMode)) return false;

            // Two profiles with no security configuration are equal once their server and working
            // mode match.
            if (first.SecurityConfig == null && second.SecurityConfig == null)
                return true;

            if (!first.SecurityConfig.Equals(second.SecurityConfig)) return false;

            return true;
        }

        static bool ProfileExists(ServerProfile profileToCheck, ServerProfile[] existingProfiles)
        {
            foreach (ServerProfile existingProfile in existingProfiles)
            {
                if (AreEqual(existingProfile, profileToCheck))
                    return true;
            }

            return false;
        }
	}
}
