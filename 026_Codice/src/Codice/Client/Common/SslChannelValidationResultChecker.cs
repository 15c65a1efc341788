using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Codice.Client.Common
{
    /// <summary>
    /// Reads the errors that SSL validation of a server certificate left.
    /// </summary>
    public static class SslChannelValidationResultChecker
    {
        public static bool IsAccepted(SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public static bool IsValidHostName(SslPolicyErrors sslPolicyErrors)
        {
            return (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0;
        }

        /// <summary>
        /// True when nothing but the host name failed, which the caller checks on its own.
        /// </summary>
        public static bool IsValidCertificate(SslPolicyErrors sslPolicyErrors)
        {
            return (sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateNameMismatch) ==
                SslPolicyErrors.None;
        }

        /// <summary>
        /// The client's own trusted certificates may only stand in for a failed chain: a server
        /// that sent no certificate is never accepted.
        /// </summary>
        public static bool IsCertificateValidationAllowed(
            SslPolicyErrors sslPolicyErrors, X509Chain chain)
        {
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
                return false;

            return chain != null;
        }
    }
}
