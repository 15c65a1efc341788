/*
 * Wraps an already open stream in SSL for a server by calling ConnectClientSsl.Connect with the
 * server's host. Certificate errors pass through untouched. An IOException is logged and rethrown
 * as a StartSslException that carries the server.
 */
using System;
using System.IO;

using PlasticPipe.Client;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace PlasticPipe.PlasticProtocol.Client
{
    public static class StartSsl
    {
        internal static Stream Start(
            PlasticServer server,
            Stream st)
        {
            try
            {
                return ConnectClientSsl.Connect(st, server.Host, true);
            }
            catch (CmServerCertificateException)
            {
                // The bare throw keeps the original stack trace, so certificate problems reach the
                // caller neither logged nor wrapped.
                throw;
            }
            catch (IOException e)
            {
                // Exception types other than these two are not caught here and propagate
                // unchanged.
                mLog.ErrorFormat("Error happened trying to SSL to {0}. {1}",
                    server.OriginalUrl, e.Message);

                throw new StartSslException(server, e);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("PlasticPipe");

        public class StartSslException : Exception
        {
            public PlasticServer Server;

            /// <summary>
            /// The message combines the server's OriginalUrl with the inner error's text, and the
            /// cause is kept as InnerException.
            /// </summary>
            public StartSslException(
                PlasticServer server,
                Exception e) : base(string.Format("SSL negotiation with server {0} failed. {1}",
                    server.OriginalUrl, e.Message), e)
            {
                Server = server;
            }
        }
    }
}
