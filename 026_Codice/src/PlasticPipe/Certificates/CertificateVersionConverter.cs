/*
 * Gets an X509Certificate2 view of a certificate. An instance that already is one comes back as
 * the same object, anything else is wrapped in a new one, and a failed construction gives false
 * with a null output.
 */
using System.Security.Cryptography.X509Certificates;

namespace PlasticPipe.Certificates
{
    static class CertificateVersionConverter
    {
        internal static bool TryToConvertToVersion2(
            X509Certificate certificate, out X509Certificate2 cert_v2)
        {
            if (certificate is X509Certificate2)
            {
                cert_v2 = (X509Certificate2)certificate;
                return true;
            }

            try
            {
                cert_v2 = new X509Certificate2(certificate);
                return true;
            }
            catch
            {
                cert_v2 = null;
                return false;
            }
        }
    }
}
