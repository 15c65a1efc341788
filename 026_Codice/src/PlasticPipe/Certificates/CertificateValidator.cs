/*
 * Decides whether a server certificate is trusted, and installs the ones the user chose to keep.
 * IsValid is the entry point: certificates accepted earlier in the session pass at once,
 * installing any that CertificateUi queued. Others must be inside their date range and then either
 * be found in the PLASTIC_STORE_NAME or personal (My) store, current user before local machine, or
 * be accepted through CertificateUi. A store match needs equal hashes, ending with an MD5
 * comparison over the raw data. FromCert builds the PlasticCertInfo used by the UI and the
 * in-memory lists.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Codice.CM.Common;
using Codice.Client.Common.UI.Certificates;

using log4net;


namespace PlasticPipe.Certificates
{
    public static class CertificateValidator
    {
        public static bool IsValid(X509Certificate certificate)
        {
            if (certificate == null)
                return false;

            int startTime = Environment.TickCount;

            try
            {
                // Session acceptance is checked first, so repeated validations of the same
                // certificate skip the date checks, store scans and prompts.
                if (CertificatesAcceptedByUser.IsAcceptedX509Certificate(certificate))
                {
                    // A certificate queued by CertificateUi with AddToStore is installed here when
                    // its SHA and MD5 match the queued entry; NeedToBeInstalled removes the entry
                    // either way.
                    if (CertificatesPendingToBeInstalled.NeedToBeInstalled(certificate))
                        InstallCertificate(certificate);

                    return true;
                }

                // Dates are checked before stores, so an installed but expired certificate is
                // refused unless it is already in the session's accepted list.
                if (!IsCertificateDateRangeValid(certificate))
                    return false;

                // The user is only asked when no store holds the certificate.
                if (!IsInstalled(certificate) && !IsAcceptedByUser(certificate))
                    return false;

                // Recording the acceptance lets the first branch short-circuit later calls for the
                // same certificate.
                CertificatesAcceptedByUser.AddAcceptedX509Certificate(certificate);
                return true;
            }
            finally
            {
                // The finally block times every exit path, including the early returns and
                // exceptions.
                int timeElapsed = Environment.TickCount - startTime;
                if (timeElapsed > 500)
                    ValidatorLogger.Log.WarnFormat("CertificateValidator.IsValid took {0} ms, probably too long", timeElapsed);
            }
        }

        internal static PlasticCertInfo FromCert(X509Certificate cert)
        {
            int startTime = Environment.TickCount;

            try
            {
                // Both the platform hash string (SHA-1) and a separately computed MD5 are
                // captured, because the acceptance list, the pending list and the store check
                // compare both.
                return new PlasticCertInfo
                {
                    Subject = cert.Subject,
                    Issuer = cert.Issuer,
                    Format = cert.GetFormat(),
                    ExpirationDateString = cert.GetExpirationDateString(),
                    KeyAlgorithm = cert.GetKeyAlgorithm(),
                    CertHashString = cert.GetCertHashString(),
                    CalculatedMd5 = CertificateMd5HashCalculator.GetCertHashString(cert),
                    bAlreadyInstalledOnServer = ContainsInstalledCertificatesForHost(cert)
                };
            }
            finally
            {
                int timeElapsed = Environment.TickCount - startTime;
                if (timeElapsed > 500)
                    ValidatorLogger.Log.WarnFormat("CertificateValidator.FromCert took {0} ms, probably too long", timeElapsed);
            }
        }

        internal static bool IsCertificateInstalled(PlasticCertInfo cert)
        {
            int startTime = Environment.TickCount;

            try
            {
                // The PLASTIC_STORE_NAME store is searched before the personal one, and each
                // search tries the current user before the local machine.
                if (IsPlasticInstalledCertificate(cert))
                    return true;

                return IsPersonalInstalledCertificate(cert);
            }
            finally
            {
                int timeElapsed = Environment.TickCount - startTime;
                if (timeElapsed > 500)
                    ValidatorLogger.Log.WarnFormat("CertificateValidator.IsCertificateInstalled took {0} ms, probably too long", timeElapsed);
            }
        }

        static bool IsPlasticInstalledCertificate(PlasticCertInfo cert)
        {
            return IsCertificateInstalled(cert, PLASTIC_STORE_NAME);
        }

        static bool IsPersonalInstalledCertificate(PlasticCertInfo cert)
        {
            return IsCertificateInstalled(cert, "My");
        }

        static bool IsCertificateInstalled(PlasticCertInfo cert, string storeName)
        {
            // Errors other than CryptographicException from the current-user search reach the
            // caller; the local-machine search below catches every exception and reports not
            // installed.
            X509Store store = new X509Store(
                storeName, StoreLocation.CurrentUser);

            if (IsCertificateInstalled(cert, store))
                return true;

            try
            {
                store = new X509Store(
                    storeName, StoreLocation.LocalMachine);

                return IsCertificateInstalled(cert, store);
            }
            catch (Exception ex)
            {
                ValidatorLogger.Log.DebugFormat(
                    "The local machine certificates are not accessible. Error: {0}",
                    ex.Message);

                return false;
            }
        }

        static bool IsCertificateDateRangeValid(X509Certificate certificate)
        {
            // DateTime.Now is local time, which matches NotBefore and NotAfter, since
            // X509Certificate2 reports both in local time.
            DateTime today = DateTime.Now;
            X509Certificate2 cert_v2;

            // With a version-2 object the typed NotBefore and NotAfter are compared; e.g. a
            // NotAfter one day in the past fails the first test. Otherwise the legacy date strings
            // are parsed below.
            if (CertificateVersionConverter.TryToConvertToVersion2(certificate, out cert_v2))
            {
                if (today > cert_v2.NotAfter)
                {
                    ValidatorLogger.Log.DebugFormat(
                        "The certificate is expired. Expiration date {0}",
                        cert_v2.NotAfter);
                    return false;
                }

                if (today < cert_v2.NotBefore)
                {
                    ValidatorLogger.Log.DebugFormat(
                        "The certificate is not still valid. Effective date {0}",
                        cert_v2.NotBefore);
                    return false;
                }

                return true;
            }

            string effectiveDateStr = certificate.GetEffectiveDateString();
            DateTime effectiveDate;

            if (!DateTime.TryParse(effectiveDateStr, out effectiveDate))
            {
                ValidatorLogger.Log.Info(
                    "The certificate effective date cannot be checked");
                return true;                
            }

            if (today < effectiveDate)
            {
                ValidatorLogger.Log.DebugFormat(
                    "The certificate is not still valid. Effective date {0}", 
                    effectiveDate);
                return false;
            }

            string expirationDateStr = certificate.GetExpirationDateString();
            DateTime expirationDate;

            if (!DateTime.TryParse(expirationDateStr, out expirationDate))
            {
                ValidatorLogger.Log.Info(
                    "The certificate expiration date cannot be checked");
                return true;                
            }

            if (today > expirationDate)
            {
                ValidatorLogger.Log.DebugFormat(
                    "The certificate is expired. Expiration date {0}", 
                    expirationDate);
                return false;
            }

            return true;
        }

        static bool IsCertificateInstalled(PlasticCertInfo cert, X509Store store)
        {
            try
            {
                // OpenExistingOnly never creates the store. A store that cannot be opened counts
                // as not installed.
                store.Open(OpenFlags.OpenExistingOnly);

                // A match needs the same subject, the same platform hash string and the same MD5
                // over the raw data; a store entry failing any of these is passed over.
                foreach(X509Certificate2 item in store.Certificates)
                {
                    if (item.Subject != cert.Subject)
                        continue;

                    if (item.GetCertHashString() != cert.CertHashString)
                        continue;

                    string certMd5 = CertificateMd5HashCalculator.GetCertHashString(item);

                    if (certMd5 == cert.CalculatedMd5)
                        return true;
                }

                return false;
            }
            catch (CryptographicException ex)
            {
                ValidatorLogger.Log.DebugFormat(
                    "IsCertificateInstalled. The store '{0}' at '{1}' cannot be open. Error: {2}",
                    store.Name, store.Location, ex.Message);
                return false;
            }
            finally
            {
                store.Close();
            }
        }

        static bool IsInstalled(X509Certificate certificate)
        {
            // Same search order as the PlasticCertInfo overload, but matching is done by
            // ContainsCertificate on the certificate itself.
            if (IsPlasticInstalledCertificate(certificate))
                return true;

            return IsPersonalInstalledCertificate(certificate);
        }

        static bool IsAcceptedByUser(X509Certificate certificate)
        {
            // With no registered handler there is no one to ask, so a certificate that is not
            // installed is refused.
            if (!CertificateUi.IsInitialized)
                return false;

            // FromCert runs before the prompt and scans the store for a certificate with the same
            // subject, which decides between the new and changed prompts.
            CertOperationResult result = CertificateUi.AcceptServerCertificate(
                FromCert(certificate));

            return ProcessCertOperationResult(certificate, result);
        }

        static bool ProcessCertOperationResult(
            X509Certificate certificate, CertOperationResult result)
        {
            switch(result)
            {
            case CertOperationResult.Cancel:
                ValidatorLogger.Log.InfoFormat(
                    "The certificate {0} has been rejected by the user",
                    certificate.GetCertHashString());
                return false;

            case CertOperationResult.DoNotAddToStore:
                ValidatorLogger.Log.InfoFormat(
                    "The certificate {0} has been accepted by the user, but it will not be installed.",
                    certificate.GetCertHashString());
                return true;

            // Installs into PLASTIC_STORE_NAME right away, so later store checks, in this process
            // or another, find it there.
            case CertOperationResult.AddToStore:
                ValidatorLogger.Log.InfoFormat(
                    "The certificate {0} has been accepted by the user and it's going to be installed.",
                    certificate.GetCertHashString());
                InstallCertificate(certificate);
                return true;

            // Any other enum value throws, and the exception escapes IsValid to its caller.
            default:
                throw new NotSupportedException("Not supported user action:" + result);
            }
        }

        static bool IsPlasticInstalledCertificate(X509Certificate certificate)
        {
            // The local machine is tried only when the current-user store lacks the certificate;
            // any exception there counts as not installed.
            if (IsCertificateInstalled(certificate,
                PLASTIC_STORE_NAME, StoreLocation.CurrentUser))
                return true;

            try
            {
                return IsCertificateInstalled(
                    certificate, PLASTIC_STORE_NAME, StoreLocation.LocalMachine);
            }
            catch(Exception ex)
            {
                ValidatorLogger.Log.DebugFormat(
                    "The local machine certificates are not accessible. Error: {0}",
                    ex.Message);

                return false;
            }
        }

        static bool IsPersonalInstalledCertificate(X509Certificate certificate)
        {
            if (IsCertificateInstalled(certificate,
                StoreName.My, StoreLocation.CurrentUser))
                return true;

            try
            {
                return IsCertificateInstalled(
                    certificate, StoreName.My, StoreLocation.LocalMachine);
            }
            catch(Exception ex)
            {
                ValidatorLogger.Log.DebugFormat(
                    "The local machine certificates are not accessible. Error: {0}",
                    ex.Message);

                return false;
            }
        }

        static bool IsCertificateInstalled(
            X509Certificate certificate, StoreName storeName, StoreLocation storeLocation)
        {
            X509Store store = new X509Store(storeName, storeLocation);
            return IsCertificateInstalled(certificate, store);
        }

        static bool IsCertificateInstalled(
            X509Certificate certificate, string storeName, StoreLocation storeLocation)
        {
            X509Store store = new X509Store(storeName, storeLocation);
            return IsCertificateInstalled(certificate, store);
        }

        static bool IsCertificateInstalled(X509Certificate certificate, X509Store store)
        {
            try
            {
                store.Open(OpenFlags.OpenExistingOnly);
                // store.Certificates is read while the store is open; the finally closes it on
                // every path.
                return ContainsCertificate(certificate, store.Certificates);                
            }
            catch (CryptographicException ex)
            {
                ValidatorLogger.Log.DebugFormat(
                    "IsCertificateInstalled. The store '{0}' at '{1}' cannot be open. Error: {2}",
                    store.Name, store.Location, ex.Message);
                return false;
            }
            finally
            {
                store.Close();
            }
        }

        static bool ContainsCertificate(
            X509Certificate certificate, X509Certificate2Collection certificates)
        {
            X509Certificate2 cert_v2;

            // Conversion decides the lookup key: the thumbprint when a version-2 object is
            // available, otherwise the serial number checked against the issuer.
            if (CertificateVersionConverter.TryToConvertToVersion2(certificate, out cert_v2))
                return ContainsCertificate_V2(cert_v2, certificates);

            return ContainsCertificate_V1(certificate, certificates);
        }

        static bool ContainsCertificate_V1(
            X509Certificate certificate,
            X509Certificate2Collection certificates)
        {
            // validOnly is false, so expired or untrusted store entries are still found; serial
            // numbers can repeat across issuers, hence the issuer check below.
            X509Certificate2Collection certs = certificates.Find(
                X509FindType.FindBySerialNumber,
                certificate.GetSerialNumberString(),
                false);

            if (certs.Count == 0)
                return false;

            foreach(X509Certificate item in certs)
            {
                if (item.Issuer != certificate.Issuer)
                    continue;

                if (item.GetCertHashString() != certificate.GetCertHashString())
                    continue;

                if (HaveSameMd5Hash(item, certificate))
                    return true;
            }

            return false;
        }

        static bool ContainsCertificate_V2(
            X509Certificate2 certificate, X509Certificate2Collection certificates)
        {
            // A thumbprint hit still has to pass the MD5 comparison over the raw data before it
            // counts as installed.
            X509Certificate2Collection certs = certificates.Find(
                X509FindType.FindByThumbprint, certificate.Thumbprint, false);

            if (certs.Count == 0)
                return false;

            foreach(X509Certificate item in certs)
            {
                if (HaveSameMd5Hash(item, certificate))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the raw digests through HashComparer, not hex strings, and recomputes both on
        /// every call.
        /// </summary>
        static bool HaveSameMd5Hash(X509Certificate cert1, X509Certificate cert2)
        {
            return HashComparer.AreEquals(
                CertificateMd5HashCalculator.GetCertHash(cert1),
                CertificateMd5HashCalculator.GetCertHash(cert2));
        }

        static bool ContainsInstalledCertificatesForHost(X509Certificate certificate)
        {
            // Only the current user's PLASTIC_STORE_NAME store is searched here, unlike the
            // installed checks, which also try My and the local machine.
            X509Store store = new X509Store(PLASTIC_STORE_NAME, StoreLocation.CurrentUser);

            try
            {
                store.Open(OpenFlags.OpenExistingOnly);

                // Any certificate with an identical subject distinguished name counts, whatever
                // its hash; e.g. an older certificate issued to the same subject makes this true.
                var subjectCerts = store.Certificates.Find(
                    X509FindType.FindBySubjectDistinguishedName,
                    certificate.Subject,
                    false);

                if (subjectCerts.Count > 0)
                    return true;

                return false;
            }
            catch (CryptographicException ex)
            {
                ValidatorLogger.Log.DebugFormat(
                    "ContainsInstalledCertificatesForHost. The store '{0}' at '{1}' cannot be open. Error: {2}",
                    store.Name, store.Location, ex.Message);
                return false;
            }
            finally
            {
                store.Close();
            }
        }

        static void InstallCertificate(X509Certificate certificate)
        {
            X509Certificate2 cert_v2;

            // X509Store.Add takes an X509Certificate2, so a certificate that cannot be converted
            // is logged and left uninstalled.
            if (!CertificateVersionConverter.TryToConvertToVersion2(certificate, out cert_v2))
            {
                ValidatorLogger.Log.ErrorFormat("The certificate {0} cannot be installed.",
                    certificate.GetCertHashString());
                return;                
            }

            X509Store store = new X509Store(PLASTIC_STORE_NAME, StoreLocation.CurrentUser);

            try
            {
                // ReadWrite without OpenExistingOnly lets the store be created if it does not
                // exist yet; errors from Open or Add propagate after the finally closes the store.
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert_v2);
            }
            finally
            {
                store.Close();
            }

            ValidatorLogger.Log.InfoFormat("The certificate {0} has been installed.",
                    certificate.GetCertHashString());
        }

        /// <summary>
        /// Name of the custom store that is searched first and that receives every install.
        /// </summary>
        const string PLASTIC_STORE_NAME = "Plastic Client";
    }
}
