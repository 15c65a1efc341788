/*
 * Sets process-wide HTTP defaults in ServicePointManager: Nagle's algorithm is off and there is no
 * Expect 100-continue handshake. The connection limit is raised to 500 on Windows and macOS only.
 * TLS 1.1 and 1.2 are added to the enabled protocols, and a custom server certificate validation
 * callback is installed.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.IO.IsolatedStorage;

using Codice.Utils;

namespace Codice.Client.Common
{
    public static class ServicePointConfigurator
    {
        public static void ConfigureServicePoint()
        {
            ServicePointManager.UseNagleAlgorithm = false;
            ServicePointManager.Expect100Continue = false;

            if (PlatformIdentifier.IsWindows() || PlatformIdentifier.IsMac())
            {
                ServicePointManager.DefaultConnectionLimit = 500;
            }

            // The bitwise OR keeps the protocols that were already enabled instead of replacing
            // them.
            ServicePointManager.SecurityProtocol |=
                SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            ServicePointManager.ServerCertificateValidationCallback =
                new System.Net.Security.RemoteCertificateValidationCallback(
                    ServerCertificateValidationCallback.CertificateValidation);
        }
    }
}
