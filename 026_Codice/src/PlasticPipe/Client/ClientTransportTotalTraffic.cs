namespace PlasticPipe.Client
{
    /// <summary>
    /// Bytes sent and received by all the calls of a transport: each call adds what its
    /// connection counted between BeginCall and EndCall.
    /// </summary>
    public class ClientTransportTotalTraffic
    {
        public Traffic BeginCall(IClientConnection conn)
        {
            return new Traffic(conn.GetSentBytes(), conn.GetRecvBytes());
        }

        public void EndCall(IClientConnection conn, Traffic trafficAtStart)
        {
            long sent = conn.GetSentBytes() - trafficAtStart.SentBytes;
            long recv = conn.GetRecvBytes() - trafficAtStart.RecvBytes;

            lock (mLock)
            {
                mTotal.SentBytes += sent;
                mTotal.RecvBytes += recv;
            }
        }

        public Traffic GetTotal()
        {
            lock (mLock)
                return mTotal;
        }

        Traffic mTotal;
        readonly object mLock = new object();
    }
}
