/*
 * Resolves users against the one server given at construction. The current user comes from that
 * server's stored credentials, or is null when there are none, and other names are looked up
 * through UserInfo.
 */
using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Find
{
    internal class FindSeidResolver : AttributeChecker.ISeidResolver
    {
        internal FindSeidResolver(string server)
        {
            mServer = server;
        }

        SEID AttributeChecker.ISeidResolver.GetCurrentUser()
        {
            Credentials credentials = CmConnection.Get().GetRemoteCreds(mServer);

            if (credentials == null)
                return null;
            return credentials.User;
        }

        SEID AttributeChecker.ISeidResolver.GetSEIDFromName(string userName)
        {
            return UserInfo.Get().GetSeidFromNameOnServer(
                mServer, userName, false);
        }

        readonly string mServer;
    }
}
