/*
 * Both public checks share one walk down the InnerException chain, and the first socket exception
 * found, outermost first, is the one judged.
 */
using System;
using System.Net.Sockets;

namespace Codice.Utils
{
    /// <summary>
    /// Finds a SocketException in an exception or its inner ones and tells whether it means the
    /// server could not be reached.
    /// </summary>
    public static class CmSocketError
    {
        public static bool IsSocketException(Exception e)
        {
            return GetSocketException(e) != null;
        }

        public static bool IsUnreachableServerError(Exception e)
        {
            SocketException socketException = GetSocketException(e);

            if (socketException == null)
                return false;

            // Example: a wrapper around a SocketException with ConnectionRefused gives true;
            // ConnectionReset or any other code gives false.
            switch (socketException.SocketErrorCode)
            {
                case SocketError.ConnectionRefused:
                case SocketError.HostUnreachable:
                case SocketError.NetworkUnreachable:
                case SocketError.HostDown:
                case SocketError.NetworkDown:
                case SocketError.TimedOut:
                case SocketError.HostNotFound:
                    return true;
                default:
                    return false;
            }
        }

        static SocketException GetSocketException(Exception e)
        {
            // A null argument ends the loop at once and gives null, so both checks answer false
            // for it.
            while (e != null)
            {
                if (e is SocketException)
                    return (SocketException)e;

                e = e.InnerException;
            }

            return null;
        }
    }
}
