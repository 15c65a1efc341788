/*
 * Decides whether an exception from a plastic protocol client connection is a known failure that
 * callers may retry, and if so wraps it in a KnownRecoverableException that keeps the original as
 * its inner exception. IsKnownRecoverableException runs a single check, which accepts only an
 * IOException that has no inner exception and comes from System.Net.Security, on a connection
 * whose reader stack holds an SslStream and that is no longer alive, and whose top stack frame is
 * SslStream.EnsureFullTlsFrameAsync.
 */
using System;
using System.IO;

using static PlasticPipe.PlasticProtocol.Client.ClientTransport;

namespace PlasticPipe.Client
{
    public class KnownRecoverableException : Exception
    {
        public KnownRecoverableException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public static bool IsKnownRecoverableException(
            Exception ex,
            IPlasticProtocolClientConnection conn,
            out KnownRecoverableException recoverableException)
        {
            // Returns true with the wrapped exception set; on false the out value is null.
            if (IsEofInEnsureFullTlsFrameAsyncException(ex, conn, out recoverableException))
                return true;

            return false;
        }

        static bool IsEofInEnsureFullTlsFrameAsyncException(
            Exception ex,
            IPlasticProtocolClientConnection conn,
            out KnownRecoverableException eofEnsuringFullTlsFrameRecoverableException)
        {
            eofEnsuringFullTlsFrameRecoverableException = null;

            IOException ioEx = ex as IOException;

            if (ioEx == null)
                return false;

            if (ioEx.InnerException != null)
                return false;

            if (ioEx.Source != "System.Net.Security")
                return false;

            if (!StreamStack.ContainsSslStream(conn.GetReader()))
                return false;

            // A connection that still looks alive means the server has not closed the socket, so
            // the error is not treated as recoverable.
            if (conn.IsAlive())
                return false;

            string[] stackLines = ex.StackTrace.Split(new char[] { '\r', '\n' });

            // Only the first stack line is tested, so the failure must start in
            // EnsureFullTlsFrameAsync itself and not just pass through it.
            if (!stackLines[0].Contains("System.Net.Security.SslStream.EnsureFullTlsFrameAsync"))
                return false;

            eofEnsuringFullTlsFrameRecoverableException = new KnownRecoverableException(
                "The error happened in the SslStream because the server shut down the socket, the error is well known and can be retried if needed", ex);

            return true;
        }
    }
}
