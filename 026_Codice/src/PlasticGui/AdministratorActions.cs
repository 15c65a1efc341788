/*
 * Answers whether a user is an administrator and lets a user claim administration of a server.
 * Checks for a given server go through that server's security handler from the shared connection,
 * while the parameterless check asks the local user info. The TryToMakeUserAdmin overloads all
 * lead to the SEID-and-server variant: it fills in the current user and, with no arguments, the
 * workspace server from the client config.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace PlasticGui
{
    public static class AdministratorActions
    {
        public static bool IsCurrentUserAdmin()
        {
            return UserInfo.Get().IsCurrentUserAdministrator();
        }

        public static bool IsCurrentUserAdmin(string server)
        {
            ISecurityHandler securityHandler = CmConnection.Get().GetSecurityHandler(server);
            return securityHandler.IsAdministrator(UserInfo.Get().GetCurrentSEID());
        }

        public static bool IsUserAdministrator(SEID seid, string server)
        {
            ISecurityHandler securityHandler = CmConnection.Get().GetSecurityHandler(server);
            return securityHandler.IsAdministrator(seid);
        }

        public static bool TryToMakeUserAdmin()
        {
            return TryToMakeUserAdmin(
                UserInfo.Get().GetCurrentSEID(), ClientConfig.Get().GetWorkspaceServer());
        }

        public static bool TryToMakeUserAdmin(string server)
        {
            return TryToMakeUserAdmin(UserInfo.Get().GetCurrentSEID(), server);
        }

        /// <summary>
        /// Ownership is only taken while the server is still owned by the everybody SEID. A server
        /// that already has a specific owner returns false and stays unchanged.
        /// </summary>
        public static bool TryToMakeUserAdmin(SEID seid, string server)
        {
            ISecurityHandler securityHandler = CmConnection.Get().GetSecurityHandler(server);

            var repSpec = new RepositoryServerInfo() { ServerName = server };
            SEID currentOwner = securityHandler.GetOwner(repSpec);

            if (!currentOwner.Equals(SEIDConsts.EVERYBODY_SEID))
                return false;

            SetOwnerCmdImpl setOwnerCmd = new SetOwnerCmdImpl(null);
            setOwnerCmd.SetOwner(server, repSpec, seid);

            return true;
        }
    }
}
