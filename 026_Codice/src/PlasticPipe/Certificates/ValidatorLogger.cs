/*
 * Writes certificate check results to one named log: a warning for an MD5 mismatch, a debug line
 * for an accepted certificate, and errors for a rejected one or a failed check. The three methods
 * with sender, certificate, chain and errors take the parameters of a remote certificate
 * validation callback but read only the certificate and errors. GetSubject lets each of them log a
 * null certificate as "(none)" instead of throwing.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using Codice.CM.Common;
using Codice.LogWrapper;

namespace PlasticPipe.Certificates
{
    /// <summary>
    /// The log of the certificate checks.
    /// </summary>
    internal static class ValidatorLogger
    {
        /// <summary>
        /// One static logger named CertificateValidator, shared by every method here.
        /// </summary>
        internal static readonly ILog Log = LogManager.GetLogger("CertificateValidator");

        /// <summary>
        /// A certificate known by its SHA hash whose MD5 does not match the one kept for it.
        /// </summary>
        internal static void LogCertificateWithInvalidMd5(
            string expectedMd5, PlasticCertInfo certificate)
        {
            // The calculated MD5 comes before the expected one in the message.
            Log.WarnFormat(
                "The certificate {0} ({1}) has the MD5 {2}, but {3} was expected.",
                certificate.Subject, certificate.CertHashString,
                certificate.CalculatedMd5, expectedMd5);
        }

        internal static void LogValidCertificateInfo(
            object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            Log.DebugFormat("The certificate {0} is accepted ({1}).",
                GetSubject(certificate), errors);
        }

        internal static void LogInvalidCertificateError(
            object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            Log.ErrorFormat("The certificate {0} is not accepted ({1}).",
                GetSubject(certificate), errors);
        }

        internal static void LogValidationCertificateError(
            object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors,
            Exception e)
        {
            // Only the exception's message is written, not its stack trace.
            Log.ErrorFormat("The certificate {0} could not be checked ({1}): {2}",
                GetSubject(certificate), errors, e.Message);
        }

        static string GetSubject(X509Certificate certificate)
        {
            // Reading Subject on a null certificate would throw, so "(none)" stands in its place.
            return certificate == null ? "(none)" : certificate.Subject;
        }
    }
}
