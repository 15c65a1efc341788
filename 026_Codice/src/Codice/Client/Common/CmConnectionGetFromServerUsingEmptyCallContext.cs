/*
 * Performs the two login-time server calls that run before any credentials exist: fetching a SEID
 * for a user and password, and fetching an OIDC sign-in URL. Each entry point parses the server
 * and throws ERROR_INCORRECT_REPSERVERSPEC when it is invalid. It then replaces the thread's call
 * context with a new empty one scoped to the server's organization and restores the saved context
 * in a finally block, so the caller's context comes back even when the request throws. Both calls
 * share GetFromPlasticProtocol, which builds a security handler proxy on a new transport through
 * the unauthenticated invoke path.
 */
using Codice.Client.Common.Connection;
using static Codice.Client.Common.Connection.GetCredentials;
using Codice.Client.Common.Connection.ServerAlias;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using PlasticPipe;
using PlasticPipe.PlasticProtocol.Client.Proxies;

namespace Codice.Client.Common
{
    public partial class CmConnection
    {
        static class GetFromServerUsingEmptyCallContext
        {
            internal static SEID GetSEID(
                string server,
                string user,
                string password,
                ICreateClientTransport createClientTransport,
                BuildPlasticServer buildPlasticServer,
                ServerAliases serverAliases,
                IAuthTokenCache authTokenCache)
            {
                PlasticServer plasticServer = buildPlasticServer.FromString(server);
                if (plasticServer == PlasticServer.Invalid)
                    throw new CmException("ERROR_INCORRECT_REPSERVERSPEC", server);

                CmCallContext backupContext = CmCallContext.Current.Get();
                try
                {
                    // Only the organization of the parsed server carries over into the new
                    // context. The credentials and flags of the caller's context are not included.
                    CmCallContext.Current.SetNewEmptyCallContext(plasticServer.Organization);

                    return GetFromPlasticProtocol(
                        plasticServer,
                        createClientTransport,
                        serverAliases,
                        authTokenCache).GetSEID(user, password);
                }
                finally
                {
                    // Restoring in finally means a rejected login or a network failure still
                    // leaves the caller's context exactly as it was saved.
                    CmCallContext.Current.Set(backupContext);
                }
            }

            internal static OidcSignInInfo GetOidcSignInUrl(
                string server,
                System.Guid state,
                ICreateClientTransport createClientTransport,
                BuildPlasticServer buildPlasticServer,
                ServerAliases serverAliases,
                IAuthTokenCache authTokenCache)
            {
                PlasticServer plasticServer = buildPlasticServer.FromString(server);
                if (plasticServer == PlasticServer.Invalid)
                    throw new CmException("ERROR_INCORRECT_REPSERVERSPEC", server);

                CmCallContext backupContext = CmCallContext.Current.Get();
                try
                {
                    CmCallContext.Current.SetNewEmptyCallContext(plasticServer.Organization);

                    return GetFromPlasticProtocol(
                        plasticServer,
                        createClientTransport,
                        serverAliases,
                        authTokenCache).GetOidcSignInUrl(state);
                }
                finally
                {
                    CmCallContext.Current.Set(backupContext);
                }
            }

            static ISecurityHandler GetFromPlasticProtocol(
                PlasticServer plasticServer,
                ICreateClientTransport createClientTransport,
                ServerAliases serverAliases,
                IAuthTokenCache authTokenCache)
            {
                // A new transport is created for every call. Aliases and the token cache are still
                // handed to the invoke method, while the login info and this connection, which the
                // normal call path passes, are not.
                IInvokeMethod invokeMethod = PlasticProtocolCmProxy.CreateForUnauthenticatedCall(
                    createClientTransport.Create(),
                    plasticServer,
                    serverAliases,
                    authTokenCache);

                // no need for ProfileManager because we are retrieving raw info from the server
                // the profile is saved afterwards

                return new SecurityHandlerProxy(plasticServer, invokeMethod);
            }
        }
    }
}
