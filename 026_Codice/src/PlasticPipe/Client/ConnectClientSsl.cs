/*
 * Wraps a stream in an SslStream and runs the client handshake for the host, using the protocols
 * in EnableSslProtocols.All and without a revocation check. When checking is on, the validation
 * callback asks GetRejectedCertificate and keeps its answer in a captured variable. If the
 * handshake then fails with an AuthenticationException, that kept answer becomes a
 * CmServerCertificateException; otherwise the original exception is rethrown. The inner stream is
 * left open, even when the SslStream is disposed after a failure.
 */
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

using Codice.CM.Common;

using PlasticPipe.Certificates;

namespace PlasticPipe.Client
{
    /// <summary>
    /// Opens the client side of a TLS channel over a stream. When the certificate is checked and
    /// the server's certificate or host name is not accepted, the handshake fails with a
    /// CmServerCertificateException that says which of the two the user must confirm.
    /// </summary>
    public static class ConnectClientSsl
    {
        public static Stream Connect(Stream st, string host, bool bCheckCertificate)
        {
            PlasticCertInfo rejectedCert = null;

            SslStream sslStream = new SslStream(st, true,
                (sender, certificate, chain, errors) =>
                {
                    if (!bCheckCertificate)
                        return true;

                    // The callback's result depends only on GetRejectedCertificate. The chain and
                    // the policy errors the platform passes in are not consulted.
                    rejectedCert = GetRejectedCertificate(host, certificate);
                    return rejectedCert == null;
                });

            try
            {
                sslStream.AuthenticateAsClient(
                    host, null, EnableSslProtocols.All, false);
            }
            catch (AuthenticationException e)
            {
                // Disposing the SslStream leaves the caller's stream open, because
                // leaveInnerStreamOpen is true.
                sslStream.Dispose();

                if (rejectedCert != null)
                    throw new CmServerCertificateException(rejectedCert, e.Message);

                throw;
            }

            return sslStream;
        }

        static PlasticCertInfo GetRejectedCertificate(string host, X509Certificate certificate)
        {
            // No certificate counts as nothing to reject, so the callback returns true.
            if (certificate == null)
                return null;

            bool bValidCert = CertificateValidator.IsValid(certificate);

            string certHost = CertificateHostValidator.GetCertificateHostName(certificate);
            // The host is accepted on an exact match that ignores case, or when
            // IsValidCertificateHost agrees. A certificate without a host name always fails this
            // check.
            bool bValidHost = certHost != null &&
                (string.Equals(certHost, host, System.StringComparison.OrdinalIgnoreCase) ||
                 CertificateHostValidator.IsValidCertificateHost(host, certHost));

            if (bValidCert && bValidHost)
                return null;

            PlasticCertInfo result = CertificateValidator.FromCert(certificate);
            result.Hostname = host;
            result.CertHostname = certHost;
            // Both flags can be set at once, for example for an invalid certificate issued to
            // another host.
            result.NeedsUserCertValidation = !bValidCert;
            result.NeedsUserHostValidation = !bValidHost;
            return result;
        }
    }
}
