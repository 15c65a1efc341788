/*
 * Accepts a TLS server certificate when there are no policy errors, or when the only error is a
 * chain error and every chain status entry reports NoError. Name mismatches, a missing certificate
 * and combined error flags are rejected.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace PlasticPipe.Tube
{
    static class TubeSslCertificateValidator
    {
        internal static bool Validate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            if (!sslPolicyErrors.Equals(
                    SslPolicyErrors.RemoteCertificateChainErrors))
                return false;

            // An empty ChainStatus array skips the loop and the certificate is accepted.
            foreach (X509ChainStatus status in chain.ChainStatus)
            {
                if (status.Status == X509ChainStatusFlags.NoError)
                {
                    continue;
                }
                return false;
            }
            return true;
        }
    }
}
