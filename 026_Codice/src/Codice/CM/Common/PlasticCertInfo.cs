/*
 * Serializable certificate description kept as display strings, with the host names involved and
 * flags for server installation and pending user checks.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class PlasticCertInfo
    {
        public string Subject;
        public string Issuer;
        public string Format;
        public string ExpirationDateString;
        public string KeyAlgorithm;
        public string CertHashString;
        public string CalculatedMd5;

        public bool bAlreadyInstalledOnServer;

        public string Hostname;
        public string CertHostname;

        /// <summary>
        /// Both validation flags default to false until set.
        /// </summary>
        public bool NeedsUserCertValidation = false;
        public bool NeedsUserHostValidation = false;
    }
}
