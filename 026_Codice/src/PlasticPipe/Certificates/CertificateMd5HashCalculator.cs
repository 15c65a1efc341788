/*
 * Computes an MD5 digest over a certificate's raw bytes, either as raw bytes for direct comparison
 * or as uppercase hex stored next to the SHA hash string in the acceptance and pending lists.
 */
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PlasticPipe.Certificates
{
    static class CertificateMd5HashCalculator
    {
        internal static string GetCertHashString(X509Certificate certificate)
        {
            return ToHex(GetCertHash(certificate));
        }

        internal static byte[] GetCertHash(X509Certificate certificate)
        {
            // Any failure, including reading the raw data, yields null instead of throwing; ToHex
            // passes that null on.
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    return md5.ComputeHash(certificate.GetRawCertData());
                }
            }
            catch
            {
                return null;
            }
        }

        static string ToHex(byte[] data)
        {
            if (data == null)
                return null;

            StringBuilder sb = new StringBuilder(data.Length * 2);

            // Two uppercase digits per byte, e.g. {0x0A, 0xFF} becomes "0AFF".
            foreach (byte b in data)
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }
    }
}
