/*
 * Keeps two optional process-wide hooks, one run before and one after a method is invoked.
 * RunBefore and RunAfter each do nothing while their hook is null. Setting a hook again replaces
 * the previous one, and passing null turns it off.
 */
using System.Net.Sockets;
using System.Security.Authentication;

using Codice.CM.Common;


namespace PlasticPipe.Server
{
    public static class BeforeAfterInvokeMethod
    {
        public delegate void RunMethodDelegate();

        public static void SetBeforeInvokeMethodDelegate(RunMethodDelegate before)
        {
            mBeforeInvokeMethod = before;
        }

        public static void SetAfterInvokeMethodDelegate(RunMethodDelegate after)
        {
            mAfterInvokeMethod = after;
        }

        internal static void RunBefore()
        {
            if (mBeforeInvokeMethod == null)
                return;

            mBeforeInvokeMethod();
        }

        internal static void RunAfter()
        {
            if (mAfterInvokeMethod == null)
                return;

            mAfterInvokeMethod();
        }

        static RunMethodDelegate mBeforeInvokeMethod = null;
        static RunMethodDelegate mAfterInvokeMethod = null;
    }
}
