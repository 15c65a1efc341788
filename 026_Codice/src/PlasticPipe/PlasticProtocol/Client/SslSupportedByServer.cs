/*
 * Keeps a lock-guarded, per-server record of SSL support, keyed by the server's FullFormedUrl. Get
 * reports Unknown until Set has stored a value for that URL, and Set overwrites any earlier value.
 */
using System.Collections.Generic;

using static PlasticPipe.PlasticProtocol.Client.ClientTransport;

namespace PlasticPipe.PlasticProtocol.Client
{
    public class SslSupportedByServer : ClientTransport.ISslSupportByServer
    {
        ClientTransport.SslSupportedByServer ClientTransport.ISslSupportByServer.Get(
            PlasticServer server)
        {
            lock (mLock)
            {
                ClientTransport.SslSupportedByServer support;
                // Servers with the same FullFormedUrl share one entry, even when they are
                // different PlasticServer objects.
                if (mSupport.TryGetValue(server.FullFormedUrl, out support))
                    return support;

                return ClientTransport.SslSupportedByServer.Unknown;
            }
        }

        void ClientTransport.ISslSupportByServer.Set(
            PlasticServer server,
            ClientTransport.SslSupportedByServer support)
        {
            lock (mLock)
            {
                // Indexer assignment adds a new entry or replaces an existing one, so the latest
                // Set wins.
                mSupport[server.FullFormedUrl] = support;
            }
        }

        Dictionary<string, ClientTransport.SslSupportedByServer> mSupport =
            new Dictionary<string, ClientTransport.SslSupportedByServer>();
        /// <summary>
        /// One lock object is used by both Get and Set, because Dictionary does not support
        /// concurrent reads and writes.
        /// </summary>
        object mLock = new object();
    }
}
