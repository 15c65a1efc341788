/*
 * Holds the single process-wide IChannelCertificateUI handler and routes certificate and host-name
 * questions through it. What was decided this session is kept in CertificatesAcceptedByUser,
 * CertificatesPendingToBeInstalled and HostAliasesAcceptedByUser. RegisterHandler must run before
 * any prompt can appear: AcceptServerCertificate cancels when no handler is set, and
 * AcceptInvalidHostname relies on its callers checking IsInitialized first.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Codice.Client.Common.UI.Certificates;
using Codice.CM.Common;

namespace PlasticPipe.Certificates 
{
    public class CertificateUi 
    {
        public static bool IsInitialized
        {
            get { return mHandler != null; }
        }

        public static void RegisterHandler(IChannelCertificateUI handler)
        {
            mHandler = handler;
        }

        /// <summary>
        /// Skips the prompt for certificates already in a store or already accepted this session. A
        /// new acceptance is recorded, and AddToStore also queues the certificate so that
        /// CertificateValidator.IsValid installs it on its next validation.
        /// </summary>
        public static CertOperationResult AcceptServerCertificateForServer(
            PlasticCertInfo cert)
        {
            if (CertificateValidator.IsCertificateInstalled(cert))
                return CertOperationResult.AddToStore;

            if (CertificatesAcceptedByUser.IsAcceptedPlasticCertInfo(cert))
                return CertOperationResult.DoNotAddToStore;

            CertOperationResult result = AcceptServerCertificate(cert);

            // A refusal is not remembered, so the user is asked again next time.
            if (result == CertOperationResult.Cancel)
                return result;

            if (result == CertOperationResult.AddToStore)            
                CertificatesPendingToBeInstalled.Add(cert);
            
            CertificatesAcceptedByUser.AddAcceptedPlasticCertInfo(cert);

            return result;
        }

        public static bool AcceptInvalidHostname(string certHostname, string serverHostname)
        {
            if (HostAliasesAcceptedByUser.IsAlreadyAccepted(certHostname, serverHostname))
                return true;

            // mHandler is used without a null check; CertificateHostValidator only reaches this
            // method after IsInitialized is true.
            bool mustAddAlias = mHandler.AcceptInvalidHostname(certHostname, serverHostname);

            if (mustAddAlias)
                HostAliasesAcceptedByUser.Add(certHostname, serverHostname);

            return mustAddAlias;
        }

        public static string GetCnField(string s)
        {
            if (s == null || s.Length == 0)
                return "";

            // Returns the text from the first "CN=" up to the next comma, keeping the prefix:
            // "O=Org, CN=srv, C=ES" gives "CN=srv". Without "CN=" the whole input comes back.
            int i = s.IndexOf("CN=");

            if (i == -1)
                return s;

            string ss = s.Substring(i);
            int j = ss.IndexOf(',');

            if (j == -1)
                return ss;

            return ss.Substring(0, j);
        }

        internal static CertOperationResult AcceptServerCertificate(
            PlasticCertInfo cert)
        {
            if (mHandler == null)
                return CertOperationResult.Cancel;

            // FromCert sets bAlreadyInstalledOnServer when the store already holds a certificate
            // with the same subject; that picks the changed-certificate prompt over the
            // new-certificate one.
            if (cert.bAlreadyInstalledOnServer)
                return mHandler.AcceptChangedServerCertificate(cert);

            return mHandler.AcceptNewServerCertificate(cert);            
        }

        static IChannelCertificateUI mHandler = null;
    }
}
