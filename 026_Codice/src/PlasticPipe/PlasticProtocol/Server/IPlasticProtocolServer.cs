/*
 * Declares the calls for starting and stopping a protocol server, replacing its socket settings
 * and assigning it an X509 certificate.
 */
using System.Security.Cryptography.X509Certificates;

using PlasticPipe.Server;

namespace PlasticPipe.PlasticProtocol.Server
{
    public interface IPlasticProtocolServer
    {
        void Start();
        void Stop();
        void UpdateSocketSettings(SocketSettings socketSettings);
        void SetCertificate(X509Certificate cert);
    }
}
