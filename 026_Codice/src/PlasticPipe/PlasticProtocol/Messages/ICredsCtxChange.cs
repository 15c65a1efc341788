/*
 * A context change that carries user credentials, read and set in pairs.
 */
using Codice.CM.Common;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public interface ICredsCtxChange : ICtxChangeMsg
    {
        Credentials GetUserCredentials();
        void SetUserCredentials(Credentials creds);
    }
}
