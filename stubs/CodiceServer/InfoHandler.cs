// Stand-in for the version-control server's info handler: the administration commands of the server's read-only mode
// (entered, left and reported; while it is on the item handler refuses check-ins) and the network benchmark, which
// takes the packets a client uploads and sends back one of the megabytes asked. A licence server is not rebuilt: the
// licence data is refused, as the other calls are not served.
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace CodiceServer
{
    class InfoHandler : IInfoHandler
    {
        internal InfoHandler(Store store)
        {
            mStore = store;
        }

        public DataPacket NetworkBenchmarkDownload(int packetSizeInMBytes)
        {
            return DataPacket.GetIOStatsDataPacket(packetSizeInMBytes);
        }

        public void NetworkBenchmarkUpload(DataPacket dataPacket)
        {
        }

        // Answers the read-only mode as it is after the command.
        public string ExecuteAdminCommand(string command)
        {
            lock (mStore)
            {
                switch (command)
                {
                    case "readonly enter":
                        mStore.ReadOnly = true;
                        break;
                    case "readonly leave":
                        mStore.ReadOnly = false;
                        break;
                    case "readonly status":
                        break;
                    default:
                        throw new CmException("ADMIN_COMMAND_NOT_VALID", command);
                }

                return mStore.ReadOnly ? "The server is in read-only mode" : "The server is not in read-only mode";
            }
        }

        public object GetServerInstanceId() { throw new NotSupportedException(); }
        public long GetUtcTimestamp() { throw new NotSupportedException(); }
        public LicenseData GetLicenseData() { throw new NotSupportedException(); }
        public void UpdateLicense(byte[] licenseData) { throw new NotSupportedException(); }
        public void ConnectToPlasticTube() { throw new NotSupportedException(); }
        public string GetTubeUser() { throw new NotSupportedException(); }
        public void DisconnectFromPlasticTube() { throw new NotSupportedException(); }
        public PlasticTubeConfiguration GetTubeConfiguration() { throw new NotSupportedException(); }
        public bool IsConnectedToPlasticTube() { throw new NotSupportedException(); }
        public void SetServerEncryption(string server, EnumCompressionType encryption, string password) { throw new NotSupportedException(); }
        public void SetTubeConfiguration(PlasticTubeConfiguration conf) { throw new NotSupportedException(); }
        public void InstallServerCertificate(PlasticCertInfo cert, bool addToStore) { throw new NotSupportedException(); }
        public WebadminAddress GetWebadminPortAndProtocol() { throw new NotSupportedException(); }

        readonly Store mStore;
    }
}
