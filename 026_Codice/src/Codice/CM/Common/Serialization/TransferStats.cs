/*
 * Keeps process-wide running totals of bytes sent and received and formats byte counts as readable
 * sizes. One lock guards both counters, so a reader always gets the two values from the same
 * moment.
 */
namespace Codice.CM.Common.Serialization
{
    public static class TransferStats
    {
        static long mSentBytes = 0;
        static long mReceivedBytes = 0;
        static object mLock = new object();

        public static void AddSent(long bytes)
        {
            lock (mLock)
            {
                mSentBytes += bytes;
            }
        }

        public static void AddReceived(long bytes)
        {
            lock (mLock)
            {
                mReceivedBytes += bytes;
            }
        }

        public static string GetStats()
        {
            long sent;
            long received;
            lock (mLock)
            {
                sent = mSentBytes;
                received = mReceivedBytes;
            }
            return string.Format("Sent {0}. Received {1}",
                    GetDesc(sent), GetDesc(received));
        }

        public static void GetStats(out long sent, out long received)
        {
            lock (mLock)
            {
                sent = mSentBytes;
                received = mReceivedBytes;
            }
        }

        public static string GetDesc(long bytes)
        {
            // Units step by powers of 1024 and print two decimals: 1536 gives 1.50 Kb and 3145728
            // gives 3.00 Mb. Anything under 1024, negatives included, prints as a plain byte
            // count.
            if (bytes < 1024)
                return string.Format("{0} bytes", bytes);

            float kb = bytes;
            if (bytes < 1024 * 1024)
            {
                return string.Format("{0:f2} Kb", kb / 1024);
            }

            if (bytes < 1024 * 1024 * 1024)
            {
                return string.Format("{0:f2} Mb", kb / 1024 / 1024);
            }

            return string.Format("{0:f2} Gb", kb / 1024 / 1024 / 1024);
        }
    }
}
