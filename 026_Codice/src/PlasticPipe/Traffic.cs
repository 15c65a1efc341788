/*
 * Pair of byte counters for data sent and received.
 */
namespace PlasticPipe
{
    public struct Traffic
    {
        public long SentBytes;
        public long RecvBytes;

        public Traffic(long sent, long recv)
        {
            SentBytes = sent;
            RecvBytes = recv;
        }
    }
}
