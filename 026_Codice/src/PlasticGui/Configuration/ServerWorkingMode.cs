/*
 * Decides which working mode the configuration should use for a server. Cloud servers always get
 * SSO, and other servers report their own mode. AD is kept only on Windows and becomes LDAP on
 * other platforms.
 */
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

using Plastic = PlasticGui.Plastic;

namespace PlasticGui.Configuration
{
    public static class ServerWorkingMode
    {
        public static SEIDWorkingMode Load(string server)
        {
            if (CmConnection.Get().IsCloud(server))
                return SEIDWorkingMode.SSOWorkingMode;

            SEIDWorkingMode mode = Plastic.API.GetWorkingMode(server);

            if (mode != SEIDWorkingMode.ADWorkingMode)
                return mode;

            return PlatformIdentifier.IsWindows() ?
                SEIDWorkingMode.ADWorkingMode : SEIDWorkingMode.LDAPWorkingMode;
        }
    }
}
