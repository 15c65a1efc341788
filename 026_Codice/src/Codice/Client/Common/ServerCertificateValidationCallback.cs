/*
 * Decides whether a server TLS certificate is accepted and logs the outcome, in the shape of a
 * RemoteCertificateValidationCallback. Checks run in order. Accepted policy results pass at once.
 * A reported host name problem is rechecked against the request host or, when that is unknown,
 * against two fixed host names. A certificate then reported valid passes, and otherwise, if the
 * policy errors and chain allow it, CertificateValidator decides. Exceptions are logged and
 * rethrown.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using PlasticPipe.Certificates;

namespace Codice.Client.Common
{
    internal static class ServerCertificateValidationCallback
    {
        internal static bool CertificateValidation(
            System.Object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (IsValid(sender, certificate, chain, sslPolicyErrors))
                {
                    ValidatorLogger.LogValidCertificateInfo(sender, certificate, chain, sslPolicyErrors);
                    return true;
                }

                ValidatorLogger.LogInvalidCertificateError(sender, certificate, chain, sslPolicyErrors);
                return false;
            }
            catch (Exception ex)
            {
                ValidatorLogger.LogValidationCertificateError(
                    sender, certificate, chain, sslPolicyErrors, ex);
                throw;
            }
        }

        static bool IsValid(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if (SslChannelValidationResultChecker.IsAccepted(sslPolicyErrors))
                return true;

            // The code's own host name check runs only when the policy errors report a name
            // problem. If it fails, the certificate is rejected without looking at the chain.
            if (!SslChannelValidationResultChecker.IsValidHostName(sslPolicyErrors))
            {
                if (!IsValidHostName(sender, certificate))
                {
                    return false;
                }
            }

            if (SslChannelValidationResultChecker.IsValidCertificate(sslPolicyErrors))
                return true;

            // Reached only when the policy errors still report a certificate problem; if further
            // validation is not allowed for these errors and this chain, the certificate is
            // rejected.
            if (!SslChannelValidationResultChecker.IsCertificateValidationAllowed(sslPolicyErrors, chain))
            {
                return false;
            }

            return CertificateValidator.IsValid(certificate);
        }

        static bool IsValidHostName(object sender, X509Certificate certificate)
        {
            string sCertificateHostName = CertificateHostValidator.GetCertificateHostName(certificate);
            string sSenderHostName = GetSenderHostName(sender);
            ValidatorLogger.Log.DebugFormat(
                "Certificate host name validation. Host:{0}. Certificate host:{1}",
                sSenderHostName, sCertificateHostName);

            // With no request host, as for an SslStream sender, the certificate must name one of
            // the two fixed hosts.
            if (sSenderHostName == null)
            {
                return IsPlasticHostCertificate(sCertificateHostName);
            }

            // Identical names pass at once, ignoring case; otherwise CertificateHostValidator
            // compares them.
            if (sSenderHostName.Equals(sCertificateHostName, StringComparison.OrdinalIgnoreCase))
                return true;
            
            return CertificateHostValidator.IsValidCertificateHost(
                sSenderHostName, sCertificateHostName);
        }

        static bool IsPlasticHostCertificate(string certHostName)
        {
            return
                certHostName.Equals(PLASTIC_HOST, StringComparison.OrdinalIgnoreCase) ||
                certHostName.Equals(CLOUD_HOST, StringComparison.OrdinalIgnoreCase);
        }

        static string GetSenderHostName(object sender)
        {
            if (sender is HttpWebRequest)
            {
                HttpWebRequest request = (HttpWebRequest)sender;
                // A request without an Address yields null, which sends the check to the
                // fixed-host comparison.
                return request.Address == null ? null : request.Address.Host;
            }

            if (sender is SslStream)
            {
                return null;
            }

            return null;
        }

        const string PLASTIC_HOST = "www.vendor-site.example";
        const string CLOUD_HOST = "cloud.vendor-site.example";
    }
}
