/*
 * Runs a callback on the .NET thread pool. When IsUnitTesting is set, it runs the callback
 * directly on the calling thread before Run returns, so tests see the work finished synchronously.
 */
using System.Threading;

namespace Codice.Client.Common.Threading
{
    public static class PlasticThreadPool
    {
        public static bool IsUnitTesting { get; set; }

        public static void Run(WaitCallback callBack)
        {
            if (IsUnitTesting)
            {
                callBack(null);
                return;
            }

            ThreadPool.QueueUserWorkItem(callBack);
        }

        public static void Run(WaitCallback callBack, object state)
        {
            if (IsUnitTesting)
            {
                callBack(state);
                return;
            }

            ThreadPool.QueueUserWorkItem(callBack, state);
        }
    }
}
