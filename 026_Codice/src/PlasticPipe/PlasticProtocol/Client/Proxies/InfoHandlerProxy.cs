/*
 * Client proxy for IInfoHandler that maps each member to a single Invoke call on the shared
 * IInvokeMethod. Each method pairs a request message with a response message of the matching type,
 * using VoidMessage on whichever side carries no data. It then returns the field of the response
 * object that Invoke filled in. Calls with no arguments still send an empty VoidMessage, and calls
 * with no result still pass an empty VoidMessage to be filled. The target server and the invoker
 * are fixed in the constructor and shared by all calls.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    /// <summary>
    /// The class keeps no state between calls besides the server and the invoker, so its methods
    /// can be called in any order.
    /// </summary>
    public class InfoHandlerProxy : IInfoHandler, IPlasticProtocolProxy
    {
        public InfoHandlerProxy(
            PlasticServer server, IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        /// <summary>
        /// Both sides are VoidMessage: the call carries no data either way, and only completing
        /// Invoke matters.
        /// </summary>
        void IInfoHandler.ConnectToPlasticTube()
        {
            VoidMessage input = new VoidMessage();
            VoidMessage output = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.ConnectToPlasticTube, input, output);
        }

        void IInfoHandler.DisconnectFromPlasticTube()
        {
            VoidMessage input = new VoidMessage();
            VoidMessage output = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.DisconnectFromPlasticTube, 
                input, output);
        }

        LicenseData IInfoHandler.GetLicenseData()
        {
            VoidMessage input = new VoidMessage();
            LicenseDataResponseMessage output = 
                new LicenseDataResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.GetLiceseData, input, output);

            return output.LicenseData; 
        }

        /// <summary>
        /// The instance id is returned as a plain object taken from the response message, with no
        /// conversion here.
        /// </summary>
        object IInfoHandler.GetServerInstanceId()
        {
            VoidMessage input = new VoidMessage();
            ServerInstanceIdResponseMessage output = 
                new ServerInstanceIdResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.GetServerInstanceId,
                input, output);

            return output.InstanceId;
        }

        PlasticTubeConfiguration IInfoHandler.GetTubeConfiguration()
        {
            VoidMessage input = new VoidMessage();
            PlasticTubeConfigurationResponseMessage output =
                 new PlasticTubeConfigurationResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.GetTubeConfiguration,
                input, output);

            return output.TubeConfiguration;
        }

        /// <summary>
        /// StringMessage serves as the response type here, while ExecuteAdminCommand uses it for
        /// both the request and the response.
        /// </summary>
        string IInfoHandler.GetTubeUser()
        {
            VoidMessage input = new VoidMessage();
            StringMessage output = new StringMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.GetTubeUser,
                input, output);

            return output.Str;
        }

        /// <summary>
        /// The timestamp is returned as the raw long from Int64ResponseMessage; no conversion to a
        /// date happens in this proxy.
        /// </summary>
        long IInfoHandler.GetUtcTimestamp()
        {
            VoidMessage input = new VoidMessage();
            Int64ResponseMessage output = new Int64ResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.GetUtcTimestamp,
                input, output);

            return output.Response;
        }

        /// <summary>
        /// Builds the same InstallServerCertificateMessage as the forwarding proxy but sends it
        /// under a different method identifier.
        /// </summary>
        void IInfoHandler.InstallServerCertificate(
            PlasticCertInfo cert, bool addToStore)
        {
            InstallServerCertificateMessage input = 
                new InstallServerCertificateMessage();
            input.CertificateInfo = cert;
            input.AddToStore = addToStore;

            VoidMessage output = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.InstallServerCertificate, 
                input, output);
        }

        bool IInfoHandler.IsConnectedToPlasticTube()
        {
            VoidMessage input = new VoidMessage();
            BoolResponseMessage output = new BoolResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.IsConnectedToPlasticTube,
                input, output);

            return output.Response;
        }

        /// <summary>
        /// The size goes out in an Int32Message, and the packet comes back in a DataPacketMessage.
        /// </summary>
        DataPacket IInfoHandler.NetworkBenchmarkDownload(
            int packetSizeInMBytes)
        {
            Int32Message input = new Int32Message();
            input.Int32 = packetSizeInMBytes;
            DataPacketMessage output = new DataPacketMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.NetworkBenchmarkDownload,
                input, output);

            return output.DataPacket; 
        }

        /// <summary>
        /// DataPacketMessage is used here as the request type, whereas the download call uses it as
        /// the response type.
        /// </summary>
        void IInfoHandler.NetworkBenchmarkUpload(DataPacket dataPacket)
        {
            DataPacketMessage input = new DataPacketMessage();
            input.DataPacket = dataPacket;
            VoidMessage output = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.NetworkBenchmarckUpload,
                input, output);
        }

        /// <summary>
        /// Same message as the forwarding variant; only the PlasticMethods identifier differs,
        /// which decides the handler on the other side.
        /// </summary>
        void IInfoHandler.SetServerEncryption(
            string server, EnumCompressionType encryption, string password)
        {
            SetServerEncryptionMessage input = new SetServerEncryptionMessage();
            input.Server = server;
            input.Encryption = encryption;
            input.Password = password;

            VoidMessage output = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.SetServerEncryption, 
                input, output);
        }

        void IInfoHandler.SetTubeConfiguration(PlasticTubeConfiguration conf)
        {
            SetTubeConfigurationMessage input = 
                new SetTubeConfigurationMessage();
            input.TubeConfiguration = conf;

            VoidMessage output = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.SetTubeConfiguration,
                input, output);
        }

        /// <summary>
        /// The license bytes are put into the message as given; nothing is returned besides
        /// completion of the call.
        /// </summary>
        void IInfoHandler.UpdateLicense(byte[] licenseData)
        {
            UpdateLicenseMessage input = new UpdateLicenseMessage();
            input.LicenseData = licenseData;

            VoidMessage output = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.UpdateLicense,
                input, output);
        }

        /// <summary>
        /// The command text goes out and the reply text comes back, both in StringMessage, with no
        /// parsing in this proxy.
        /// </summary>
        string IInfoHandler.ExecuteAdminCommand(string command)
        {
            StringMessage input = new StringMessage();
            input.Str = command;

            StringMessage output = new StringMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.ExecuteAdminCommand,
                input, output);

            return output.Str;
        }

        /// <summary>
        /// The port and protocol come back together as a WebadminAddress read from the response
        /// message.
        /// </summary>
        WebadminAddress IInfoHandler.GetWebadminPortAndProtocol()
        {
            VoidMessage input = new VoidMessage();
            WebadminAddressMessage output = new WebadminAddressMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.GetWebadminPortAndProtocol,
                input, output);

            return output.WebadminAddress;
        }

        /// <summary>
        /// Exposes the invoker passed to the constructor so callers can reach the underlying
        /// channel.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        /// <summary>
        /// Target server for every call; assigned only in the constructor and never changed
        /// afterwards.
        /// </summary>
        PlasticServer mServer;

        IInvokeMethod mInvokeMethod;
    }
}
