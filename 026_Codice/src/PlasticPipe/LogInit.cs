/*
 * Tags the calling thread's log context with a role prefix and its managed thread id, and blanks
 * the request-related properties, so each server thread's log lines show which thread wrote them.
 */
using System.Threading;

using Codice.LogWrapper;

namespace PlasticPipe
{
    static class LogInit
    {
        internal static void InitLogForWorkerThread()
        {
            InitLogJustWithThId("W-");
        }

        internal static void InitLogForConnectionCollectorThread()
        {
            InitLogJustWithThId("ConnCollector-");
        }

        internal static void InitLogForNetworkThread()
        {
            InitLogJustWithThId("NetworkThread-");
        }

        internal static void InitLogForReceiveAsyncThread()
        {
            InitLogJustWithThId("A-");
        }

        internal static void InitLogForSocketAcceptThread()
        {
            InitLogJustWithThId("S-");
        }

        internal static void InitLogForTubeServerThread()
        {
            InitLogJustWithThId("Tube-");
        }

        internal static void InitLogForUdtServerThread()
        {
            InitLogJustWithThId("Udt-");
        }

        static void InitLogJustWithThId(string thIdPrefix)
        {
            // Must run on the thread being tagged, because it reads CurrentThread; a worker whose
            // id is 7 gets ThreadId W-7.
            LogManager.SetThreadContextProperty("ThreadId", thIdPrefix + Thread.CurrentThread.ManagedThreadId);
            // These are set to empty rather than left alone, so values from earlier work on the
            // same thread do not show up in its lines.
            LogManager.SetThreadContextProperty("RequestId", string.Empty);
            LogManager.SetThreadContextProperty("UserId", string.Empty);
            LogManager.SetThreadContextProperty("ClientMachine", string.Empty);
            LogManager.SetThreadContextProperty("TransactionID", string.Empty);
        }
    }
}
