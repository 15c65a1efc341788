/*
 * Combined flag set that allows TLS 1.0, 1.1 and 1.2 on secure streams.
 */
using System.Security.Authentication;

namespace PlasticPipe
{
    static class EnableSslProtocols
    {
        internal static SslProtocols All =
            SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
    }
}
