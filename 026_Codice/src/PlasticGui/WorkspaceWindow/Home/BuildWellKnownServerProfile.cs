/*
 * Builds an on-demand server profile from the client configuration's server, working mode and
 * security settings, named with the localized default-configuration text.
 */
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Home
{
    public static class BuildWellKnownServerProfile
    {
        public static ServerProfile ForClientConfigData(ClientConfigData clientConfig)
        {
            return new ServerProfile(
                ClientCommonLocalization.GetString(ClientCommonLocalization.Name.UsingDefaultConfiguration),
                clientConfig.WorkspaceServer,
                clientConfig.WorkingMode,
                clientConfig.SecurityConfig,
                ProfileConnectionType.OnDemand);
        }
    }
}
