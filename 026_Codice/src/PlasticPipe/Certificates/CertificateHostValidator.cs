/*
 * Decides whether a server certificate's host name may be used for the host being connected to,
 * and extracts that name from a certificate. IsValidCertificateHost accepts only through
 * IsAcceptedByUser. With no UI handler registered, only host/alias pairs already stored in
 * HostAliasesAcceptedByUser pass. With a handler, CertificateUi checks those pairs and otherwise
 * asks the user, remembering a yes. GetCertificateHostName supplies the certificate side of that
 * comparison.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;

namespace PlasticPipe.Certificates 
{
    public static class CertificateHostValidator
    {
        public static bool IsValidCertificateHost(string hostName, string certHostName)
        {
            // A certificate with no host name it can recover, for example when
            // GetCertificateHostName returns null, is rejected outright, before any prompt.
            if (certHostName == null)
            {
                ValidatorLogger.Log.Debug("The certificate host cannot be found.");
                return false;
            }

            // Argument order flips here: the certificate's name becomes the lookup key, and the
            // connected host is the alias looked up under it.
            bool vIsAccepted = IsAcceptedByUser(certHostName, hostName);

            if (vIsAccepted)
            {
                ValidatorLogger.Log.DebugFormat(
                    "The certificate issued to {0} is acepted to {1}.",
                    certHostName, hostName);
            }

            return vIsAccepted;
        }

        public static string GetCertificateHostName(X509Certificate certificate)
        {
            if (certificate == null)
                return null;

            X509Certificate2 cert_v2;

            if (CertificateVersionConverter.TryToConvertToVersion2(certificate, out cert_v2))
            {
                // SimpleName normally yields the subject's CN; a null or empty result, or a failed
                // conversion, falls through to parsing Subject by hand.
                string hostName = cert_v2.GetNameInfo(X509NameType.SimpleName, false);

                if (!string.IsNullOrEmpty(hostName))
                    return hostName;
            }

            // Captures the text after CN= up to the next comma, allowing spaces around '='; e.g.
            // Subject "CN = srv01, O=Org" gives "srv01".
            Regex sExpReg = new Regex(
                @"CN\s*=\s*([^,]*)");

            MatchCollection col = sExpReg.Matches(certificate.Subject);

            // A subject with no CN match, or with several, yields null rather than picking one.
            if (col.Count != 1)
                return null;

            if (!col[0].Success)
                return null;

            if (col[0].Groups.Count < 2)
                return null;

            return col[0].Groups[1].Value.ToString();
        }

        static bool IsAcceptedByUser(string certHostName, string hostName)
        {
            // Without a registered handler nobody can be asked, so only aliases already stored
            // count and nothing new is added.
            if (!CertificateUi.IsInitialized)
                return HostAliasesAcceptedByUser.IsAlreadyAccepted(certHostName, hostName);

            if (!CertificateUi.AcceptInvalidHostname(certHostName, hostName))
            {
                ValidatorLogger.Log.InfoFormat(
                    "The certificate issued to {0} has not been acepted to {1} by the user.",
                    certHostName, hostName);

                return false;
            }

            ValidatorLogger.Log.InfoFormat(
                "The certificate issued to {0} has been acepted to {1} by the user.",
                certHostName, hostName);

            return true;
        }
    }
}
