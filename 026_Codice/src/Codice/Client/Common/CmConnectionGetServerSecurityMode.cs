/*
 * Asks a server which security working mode it uses, before the client has logged in. Get parses
 * the URL and throws ERROR_INCORRECT_REPSERVERSPEC when it is invalid. It then swaps in an empty
 * call context for the server's organization and restores the previous context in a finally block.
 * The request goes through a repository handler proxy whose invoke method is InvokeMethodAdapter.
 * That adapter sends the call straight to a new transport with fixed credentials, bypassing
 * profiles, tokens and aliases.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Interfaces;

using PlasticPipe;
using PlasticPipe.PlasticProtocol.Client;
using PlasticPipe.PlasticProtocol.Client.Proxies;
using PlasticPipe.PlasticProtocol.Messages;

namespace Codice.Client.Common
{
    public partial class CmConnection
    {
        static class GetServerSecurityMode
        {
            internal static SEIDWorkingMode Get(
                string server,
                ClientConfig clientConfig,
                ICreateClientTransport createClientTransport,
                BuildPlasticServer buildPlasticServer)
            {
                PlasticServer plasticServer = buildPlasticServer.FromString(server);
                if (plasticServer == PlasticServer.Invalid)
                    throw new CmException("ERROR_INCORRECT_REPSERVERSPEC", server);

                CmCallContext backupContext = CmCallContext.Current.Get();
                try
                {
                    // The swap keeps the caller's context out of this request; the finally block
                    // below puts it back even if the server cannot be reached.
                    CmCallContext.Current.SetNewEmptyCallContext(plasticServer.Organization);
                    return GetFromPlasticProtocol(
                        plasticServer,
                        createClientTransport,
                        CmConnection.GetConnTimeoutMillisec(clientConfig)).GetWorkingMode();
                }
                finally
                {
                    CmCallContext.Current.Set(backupContext);
                }
            }

            static IRepositoryHandler GetFromPlasticProtocol(
                PlasticServer plasticServer,
                ICreateClientTransport createClientTransport,
                int connTimeoutMillisec)
            {
                return new RepositoryHandlerProxy(
                        plasticServer,
                        new InvokeMethodAdapter(createClientTransport.Create()));
            }

            class InvokeMethodAdapter : IInvokeMethod
            {
                internal InvokeMethodAdapter(ClientTransport ct)
                {
                    mClientTransport = ct;
                }

                /// <summary>
                /// New fixed credentials, an empty non-group SEID in AD working mode, are built on
                /// every invocation. The transport receives them together with the method and
                /// messages unchanged.
                /// </summary>
                void IInvokeMethod.Invoke(
                    PlasticServer server,
                    PlasticMethods method,
                    INetworkMessage msg,
                    INetworkMessage response)
                {
                    Credentials creds = new Credentials(
                        new SEID("", false), SEIDWorkingMode.ADWorkingMode);

                    mClientTransport.InvokeMethod(
                        server, method, creds, msg, response);
                }

                ulong IInvokeMethod.GetSentBytes()
                {
                    throw new NotImplementedException();
                }

                ulong IInvokeMethod.GetRecvBytes()
                {
                    throw new NotImplementedException();
                }

                readonly ClientTransport mClientTransport;
            }
        };
    }
}
