/*
 * Keeps the process-wide list of certificates accepted during this session, each identified by its
 * platform hash string and its MD5 over the raw data. CertificateValidator and CertificateUi add
 * entries after an acceptance and query them before doing store lookups or prompts, and every
 * access holds mSyncLock. An entry matches only when both hashes agree; a SHA match with a
 * different MD5 is logged through ValidatorLogger and is not accepted. The list starts with six
 * preset entries.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using Codice.CM.Common;

namespace PlasticPipe.Certificates
{
    public static class CertificatesAcceptedByUser
    {
        public static void AddAcceptedX509Certificate(X509Certificate certificate)
        {
            // Both hashes are computed outside the lock; the list is not checked for duplicates,
            // so adding the same certificate again adds a second entry.
            CertificateId certid = new CertificateId(
                certificate.GetCertHashString(),
                Certificates.CertificateMd5HashCalculator.GetCertHashString(certificate));

            lock (mSyncLock)
            {
                mAcceptedCertificates.Add(certid);
            }
        }

        internal static void AddAcceptedPlasticCertInfo(PlasticCertInfo certificate)
        {
            CertificateId certid = new CertificateId(
                certificate.CertHashString, certificate.CalculatedMd5);

            lock (mSyncLock)
            {
                mAcceptedCertificates.Add(certid);
            }
        }

        internal static bool IsAcceptedPlasticCertInfo(PlasticCertInfo certificate)
        {
            lock (mSyncLock)
            {
                foreach (CertificateId certid in mAcceptedCertificates)
                {
                    // Scanning continues after an MD5 mismatch, so a later entry with the same SHA
                    // and a matching MD5 can still accept.
                    if (certificate.CertHashString != certid.ShaCertificateHash)
                        continue;

                    if (certificate.CalculatedMd5 == certid.Md5CertificateHash)
                        return true;

                    ValidatorLogger.LogCertificateWithInvalidMd5(
                        certid.Md5CertificateHash, certificate);
                }
            }

            return false;
        }

        internal static bool IsAcceptedX509Certificate(X509Certificate certificate)
        {
            lock (mSyncLock)
            {
                string certHash = null;

                foreach (CertificateId certid in mAcceptedCertificates)
                {
                    if (certificate.GetCertHashString() != certid.ShaCertificateHash)
                        continue;

                    // The MD5 is computed at most once, and only when some entry's SHA hash
                    // matches, so certificates unknown to the list never pay for it.
                    if (certHash == null)
                        certHash = Certificates.CertificateMd5HashCalculator.GetCertHashString(certificate);

                    if (certHash == certid.Md5CertificateHash)
                        return true;

                    // FromCert builds a PlasticCertInfo just for this log entry, and that includes
                    // its store lookup for certificates with the same subject.
                    ValidatorLogger.LogCertificateWithInvalidMd5(
                        certid.Md5CertificateHash,
                        CertificateValidator.FromCert(certificate));
                }
            }

            return false;
        }

        /// <summary>
        /// Hash pair identifying an accepted certificate; both values are uppercase hex strings, as
        /// produced by GetCertHashString and CertificateMd5HashCalculator.
        /// </summary>
        class CertificateId
        {
            internal readonly string ShaCertificateHash;
            internal readonly string Md5CertificateHash;

            internal CertificateId(string shaHash, string md5Hash)
            {
                ShaCertificateHash = shaHash;
                Md5CertificateHash = md5Hash;
            }
        }

        static object mSyncLock = new object();
    
        /// <summary>
        /// The shown code only ever appends to this list, so accepted certificates stay accepted
        /// for the life of the process.
        /// </summary>
        static List<CertificateId> mAcceptedCertificates =
            new List<CertificateId>();

        /// <summary>
        /// Preloaded pairs are accepted by the first branch of IsValid before any dates, stores or
        /// prompts are consulted.
        /// </summary>
        static CertificatesAcceptedByUser()
        {
            mAcceptedCertificates.Add(
                new CertificateId(
                    "1B8FFCEBF50FE0701B24E863541EDA8950A5827B",
                    "218692BDA94D972B810DF824E66C4312"));

            mAcceptedCertificates.Add(
                new CertificateId(
                    "E860344BF9E13C71467E9CB538739755E8ABA96A",
                    "3154D540194732A812B4634CD7EEDABF"));

            mAcceptedCertificates.Add(
                new CertificateId(
                    "8AF533F96DEB39BD789660B83644E553E8D91738",
                    "F01603F62B8DF5A868BB3069CDF999FB"));

            mAcceptedCertificates.Add(
                new CertificateId(
                    "31A07BBEC5B2891E262A131CAFA9622802AED5C8",
                    "5447F2F237407FE3B32B5F7AC645D33D"));

            mAcceptedCertificates.Add(
                new CertificateId(
                    "6A812EF99286C1484E0337473A2D7DE326DD628B",
                    "F91DB33D424FA902BCF2EEF422E6EBDD"));

            mAcceptedCertificates.Add(
                new CertificateId(
                    "63A481E3B9224E856B23F67C40A8112D1C3BD882",
                    "C604C3E187E99C034C564A96CA813CB0"));
        }
    }
}
