using Codice.CM.Common;

using PlasticPipe.Certificates;

namespace Codice.Client.Common.UI.Certificates
{
    /// <summary>
    /// Asks the user about a server certificate the machine does not trust yet.
    /// </summary>
    public interface IChannelCertificateUI
    {
        CertOperationResult AcceptNewServerCertificate(PlasticCertInfo cert);
        CertOperationResult AcceptChangedServerCertificate(PlasticCertInfo cert);
        bool AcceptInvalidHostname(string certHostname, string serverHostname);
    }
}
