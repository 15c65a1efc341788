using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    /// <summary>
    /// Sends a request to a server and fills the response the caller passes in. The byte counters
    /// total what went out and came in through it.
    /// </summary>
    public interface IInvokeMethod
    {
        void Invoke(
            PlasticServer server,
            PlasticMethods method,
            INetworkMessage msg,
            INetworkMessage response);

        ulong GetSentBytes();
        ulong GetRecvBytes();
    }
}
