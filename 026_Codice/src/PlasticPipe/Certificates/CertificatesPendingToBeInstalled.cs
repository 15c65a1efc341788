/*
 * Queues certificates the user chose to install until CertificateValidator.IsValid next validates
 * them, keyed by platform hash string under mLock. CertificateUi.AcceptServerCertificateForServer
 * adds entries, and NeedToBeInstalled consumes them.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using Codice.CM.Common;

namespace PlasticPipe.Certificates
{
    public static class CertificatesPendingToBeInstalled
    {
        public static void Add(PlasticCertInfo certInfo)
        {
            PlasticCertInfo existing;

            lock(mLock)
            {
                // The first entry for a hash wins; a repeat with the same MD5 is ignored, and one
                // with a different MD5 is logged and not stored.
                if (!mPendingList.TryGetValue(certInfo.CertHashString, out existing))
                {
                    mPendingList.Add(certInfo.CertHashString, certInfo);
                    return;                    
                }

                if (existing.CalculatedMd5 == certInfo.CalculatedMd5)                
                    return;                
            }

            // Reached only on an MD5 mismatch, and the logging happens after the lock is released.
            ValidatorLogger.LogCertificateWithInvalidMd5(
                existing.CalculatedMd5, certInfo);
        }

        internal static bool NeedToBeInstalled(X509Certificate cert)
        {
            PlasticCertInfo existing;

            lock(mLock)
            {
                if (!mPendingList.TryGetValue(cert.GetCertHashString(), out existing))
                    return false;

                // The entry is removed before the MD5 check, so each queued entry triggers at most
                // one install, and a mismatch discards it.
                mPendingList.Remove(cert.GetCertHashString());

                string certMd5 = Certificates.CertificateMd5HashCalculator.GetCertHashString(cert);

                if (certMd5 == existing.CalculatedMd5)
                    return true;
            }

            ValidatorLogger.LogCertificateWithInvalidMd5(
                existing.CalculatedMd5,
                CertificateValidator.FromCert(cert));

            return false;
        }

        static object mLock = new object();

        static Dictionary<string, PlasticCertInfo> mPendingList =
            new Dictionary<string,PlasticCertInfo>();
    }
}
