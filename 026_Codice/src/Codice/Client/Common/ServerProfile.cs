/*
 * Defines a serializable connection profile holding a name, server, working mode text, security
 * config and connection type, with helpers that interpret those strings. ServerProfileData wraps
 * an array of profiles.
 */
using System;
using Codice.CM.Common;
using Codice.Client.Common;
using System.ComponentModel;

namespace Codice.Client.Common
{
    [Serializable]
    public class ServerProfile
    {
        public string Name;
        public string Server;
        public string WorkingMode;
        public string SecurityConfig;
        public bool IsDefault;
        [DefaultValue(ProfileConnectionType.OnDemand)]
        public ProfileConnectionType ConnectionType = ProfileConnectionType.OnDemand;

        public ServerProfile(
            string name,
            string server,
            string workingModeString,
            string securityConfig,
            ProfileConnectionType connectionType)
        {
            Name = name;
            Server = server;
            WorkingMode = workingModeString;
            SecurityConfig = securityConfig;
            ConnectionType = connectionType;
        }

        /// <summary>
        /// This is the parameterless constructor for serializers. Fields keep their defaults, so
        /// ConnectionType is OnDemand.
        /// </summary>
        ServerProfile()
        {
        }

        public SEIDWorkingMode GetSEIDWorkingMode()
        {
            // Unknown or missing mode text maps to NameWorkingMode.
            return SEIDWorkingModeConverter.GetEnumWorkingMode(WorkingMode);
        }

        public bool IsCloud()
        {
            if (string.IsNullOrEmpty(Server))
                return false;

            // Any server whose text ends with the cloud alias counts as cloud, using a
            // culture-sensitive EndsWith.
            return Server.EndsWith(CloudServer.AtCloudAlias);
        }

        public bool IsLocalServer()
        {
            if (string.IsNullOrEmpty(Server))
                return false;

            // Only the exact lowercase "local" matches, so "Local" does not.
            return Server.Equals("local", StringComparison.InvariantCulture);
        }
    }

    public class ServerProfileData
    {
        public ServerProfile[] Profiles;
    }
}
