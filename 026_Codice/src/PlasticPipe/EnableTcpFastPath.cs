/*
 * On Windows only, issues a fixed socket I/O control with the value 1 on the given socket and logs
 * whether it worked. After the first failure, a process-wide flag stops every later attempt.
 */
using System;
using System.Net.Sockets;

using Codice.LogWrapper;
using Codice.Utils;

namespace PlasticPipe
{
    public static class EnableTcpFastPath
    {
        public static void Enable(Socket s)
        {
            if (!PlatformIdentifier.IsWindows())
                return;

            if (mbDontTryToEnableAgain)
                return;

            // The option value is the integer 1 as a four-byte array.
            byte[] in_value = BitConverter.GetBytes(1);
            try
            {
                s.IOControl(-1744830448, in_value, null);
                mLog.Info("Tcp Fast Path enabled");
            }
            catch (SystemException e)
            {
                mbDontTryToEnableAgain = true;
                mLog.ErrorFormat("Setting Loopback Fast Path Failed. {0}", e.Message);
            }
        }

        static bool mbDontTryToEnableAgain = false;

        readonly static ILog mLog = LogManager.GetLogger("networkserver");
    }
}
