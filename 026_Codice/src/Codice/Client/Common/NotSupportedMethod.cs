/*
 * Decides whether an exception counts as a not-supported-method error. A CmException is ruled out
 * first. Otherwise the following count: a missing method, an unsupported method version, an
 * IOException whose message is exactly "End of file", or an IOException wrapping a socket
 * connection reset.
 */
using System;
using System.IO;

using Codice.CM.Common;
using static PlasticPipe.PlasticProtocol.Messages.MethodVersion;

namespace Codice.Client.Common
{
    public static class NotSupportedMethod
    {
        public static bool IsNotSupportedMethodError(Exception ex)
        {
            if (ex is CmException)
                return false;

            return IsPlasticPipeNotSupportedMethodException(ex);
        }

        /// <summary>
        /// Narrower test that accepts only the version mismatch, with no IOException handling and
        /// no CmException filter.
        /// </summary>
        public static bool IsPlasticPipeNotSupportedMethodVersionException(Exception ex)
        {
            return ex is MethodVersionNotSupportedException;
        }

        static bool IsPlasticPipeNotSupportedMethodException(Exception ex)
        {
            if (ex is MethodNotFoundException)
                return true;

            if (ex is MethodVersionNotSupportedException)
                return true;

            if (ex is IOException)
            {
                if (ex.Message == "End of file")
                    return true;

                if (ex.InnerException == null)
                    return false;

                if (!(ex.InnerException is System.Net.Sockets.SocketException))
                    return false;

                return ((System.Net.Sockets.SocketException)ex.InnerException).SocketErrorCode == System.Net.Sockets.SocketError.ConnectionReset;
            }

            return false;
        }
    }
}
