/*
 * Loads a certificate with its private key from a PFX file, returning null on any failure, so
 * callers must check the result for null.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Codice.Client.Common.UI.Certificates;
using Cm = Codice.CM.Common;

namespace PlasticPipe.Certificates
{
    public static class PfxCertificate
    {
        static readonly Codice.LogWrapper.ILog mLog =
            Codice.LogWrapper.LogManager.GetLogger("Channel");

        public static X509Certificate2 Load(string pfxPath, string password)
        {
            try
            {
                // Exportable marks the imported private key as exportable; a wrong password or an
                // unreadable file throws and ends in the catch below.
                X509Certificate2 cert = new X509Certificate2(
                    pfxPath, password, X509KeyStorageFlags.Exportable);

                // A file that loads but holds no private key is refused with its own error
                // message.
                if (cert.PrivateKey == null)
                {
                    mLog.ErrorFormat(
                        "Certificate '{0}' is not valid. It doesn't include a private key",
                        pfxPath);
                    return null;
                }

                return cert;

            }
            catch(Exception ex)
            {
                // Errors go to the "Channel" logger with the path and the message; the stack trace
                // is logged separately at debug level.
                mLog.ErrorFormat(
                    "Error importing certificate '{0}': {1},", 
                    pfxPath, ex.Message);

                mLog.Debug(ex.StackTrace);
                return null;
            }
        }
    }
}
