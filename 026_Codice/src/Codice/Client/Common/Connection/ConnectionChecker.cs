/*
 * Checks whether a repository server responds, defaulting to the configured workspace server, and
 * detects client-version mismatch errors by exception key or by localized message prefix.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Interfaces;
namespace Codice.Client.Common.Connection
{
    public static class ConnectionChecker
    {
        public static bool CheckConnection()
        {
            return CheckConnection(ClientConfig.Get().GetWorkspaceServer());
        }

        public static bool CheckConnection(string server)
        {
            IRepositoryHandler repositoryHandler = CmConnection.Get().GetRepositoryHandler(server);
            return repositoryHandler.CheckConnection();
        }

        public static bool IsInValidClientVersion(Exception ex)
        {
            if (ex is CmClientException)
            {
                string keyMessage = ((CmException)ex).KeyMessage;
                return keyMessage == "CLIENT_VERSION_DOESNT_MATCH";
            }

            // Exceptions that are not CmClientException are matched by text instead of a key, so
            // the start of the message is compared with the localized mismatch text.
            return ex.Message.StartsWith(
                CommonTypesLocalization.GetString(CommonTypesLocalization.Name.ClientVersionDoesntMatch));
        }
    }
}
