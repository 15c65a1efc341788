/*
 * Serves the server-information group of protocol methods. Handles tests a method against a range
 * whose ends are GetServerInstanceId and GetWebadminPortAndProtocol, and ProcessMessage switches
 * to one private routine per method. Every routine deserializes its request, calls
 * finished.Notify, and then calls the matching IInfoHandler method. Any result is wrapped in a
 * response message such as BoolResponseMessage, StringMessage or Int64ResponseMessage. Methods
 * with no arguments still deserialize a VoidMessage so they keep the same read-then-notify order.
 * The handler and method range are set in the constructor and are the only state.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    internal class InfoHandlerStub : IStub
    {
        /// <summary>
        /// The range ends are not the first and last cases of the switch. Whether a case can be
        /// reached through Handles therefore depends on where each PlasticMethods value falls
        /// relative to these two ends.
        /// </summary>
        internal InfoHandlerStub(IInfoHandler handler)
        {
            mInfoHandler = handler;
            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.GetServerInstanceId;
            mMethodRange.End = PlasticMethods.GetWebadminPortAndProtocol;
        }

        public bool Handles(PlasticMethods method)
        {
            return mMethodRange.Contains(method);
        }

        public INetworkMessage ProcessMessage(
            PlasticMethods method,
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            // Dispatches by method. For example, GetUtcTimestamp reads an empty VoidMessage, gets
            // a long from the handler, and returns it in an Int64ResponseMessage.
            switch (method)
            {
                case PlasticMethods.ConnectToPlasticTube:
                    return ConnectToPlasticTube(reader, finished);
                case PlasticMethods.DisconnectFromPlasticTube:
                    return DisconnectFromPlasticTube(reader, finished);
                case PlasticMethods.GetLiceseData:
                    return GetLicenseData(reader, finished);
                case PlasticMethods.GetServerInstanceId:
                    return GetServerInstanceId(reader, finished);
                case PlasticMethods.GetTubeConfiguration:
                    return GetTubeConfiguration(reader, finished);
                case PlasticMethods.GetTubeUser:
                    return GetTubeUser(reader, finished);
                case PlasticMethods.GetUtcTimestamp:
                    return GetUtcTimestamp(reader, finished);
                case PlasticMethods.InstallServerCertificate:
                    return InstallServerCertificate(reader, finished);
                case PlasticMethods.IsConnectedToPlasticTube:
                    return IsConnectedToPlasticTube(reader, finished);
                case PlasticMethods.NetworkBenchmarckUpload:
                    return NetworkBenchmarkUpload(reader, finished);
                case PlasticMethods.NetworkBenchmarkDownload:
                    return NetworkBenchmarkDownload(reader, finished);
                case PlasticMethods.SetServerEncryption:
                    return SetServerEncryption(reader, finished);
                case PlasticMethods.SetTubeConfiguration:
                    return SetTubeConfiguration(reader, finished);
                case PlasticMethods.UpdateLicense:
                    return UpdateLicense(reader, finished);
                case PlasticMethods.ExecuteAdminCommand:
                    return ExecuteAdminCommand(reader, finished);
                case PlasticMethods.GetWebadminPortAndProtocol:
                    return GetWebadminPortAndProtocol(reader, finished);
            }
            // Any method without a case yields null rather than a response message.
            return null;
        }

        INetworkMessage ConnectToPlasticTube(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            // The VoidMessage carries no arguments. Deserializing it still reads this routine's
            // part of the request before Notify, as every routine here does.
            VoidMessage msg = new VoidMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Connect and disconnect return nothing to the caller, so a fresh VoidMessage serves
            // as the acknowledgement.
            mInfoHandler.ConnectToPlasticTube();
            return new VoidMessage();
        }

        INetworkMessage DisconnectFromPlasticTube(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage msg = new VoidMessage();
            msg.Deserialize(reader);

            finished.Notify();

            mInfoHandler.DisconnectFromPlasticTube();
            return new VoidMessage();
        }

        INetworkMessage GetLicenseData(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage msg = new VoidMessage();
            msg.Deserialize(reader);

            finished.Notify();

            LicenseData data = mInfoHandler.GetLicenseData();
            return new LicenseDataResponseMessage() { LicenseData = data };
        }

        INetworkMessage GetServerInstanceId(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage msg = new VoidMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The instance id is typed as object and placed in the response unchanged, so its
            // concrete type is whatever the handler returns.
            object instanceId = mInfoHandler.GetServerInstanceId();
            return new ServerInstanceIdResponseMessage() { InstanceId = instanceId };
        }

        INetworkMessage GetTubeConfiguration(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage msg = new VoidMessage();
            msg.Deserialize(reader);

            finished.Notify();

            PlasticTubeConfiguration configuration = mInfoHandler.GetTubeConfiguration();
            return new PlasticTubeConfigurationResponseMessage() { TubeConfiguration = configuration };
        }

        INetworkMessage GetTubeUser(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage msg = new VoidMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The handler's user string is returned in a StringMessage, the same message type used
            // for the admin command reply.
            string str = mInfoHandler.GetTubeUser();
            return new StringMessage() { Str = str };
        }

        INetworkMessage GetUtcTimestamp(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage msg = new VoidMessage();
            msg.Deserialize(reader);

            finished.Notify();

            long result = mInfoHandler.GetUtcTimestamp();
            return new Int64ResponseMessage() { Response = result };
        }

        INetworkMessage InstallServerCertificate(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            InstallServerCertificateMessage msg = new InstallServerCertificateMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Same call shape as the forwarding stub's certificate installation, but addressed to
            // IInfoHandler. Certificate info and the AddToStore flag are passed as read.
            mInfoHandler.InstallServerCertificate(msg.CertificateInfo, msg.AddToStore);

            return new VoidMessage();
        }

        INetworkMessage IsConnectedToPlasticTube(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage msg = new VoidMessage();
            msg.Deserialize(reader);

            finished.Notify();

            bool result = mInfoHandler.IsConnectedToPlasticTube();
            return new BoolResponseMessage() { Response = result };
        }

        INetworkMessage NetworkBenchmarkDownload(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            Int32Message msg = new Int32Message();
            msg.Deserialize(reader);

            finished.Notify();

            // The request's single integer is passed to the handler unchanged. The DataPacket the
            // handler returns goes back in a DataPacketMessage.
            DataPacket data = mInfoHandler.NetworkBenchmarkDownload(msg.Int32);
            return new DataPacketMessage() { DataPacket = data };
        }

        INetworkMessage NetworkBenchmarkUpload(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            DataPacketMessage msg = new DataPacketMessage();

            // Deserialize sits inside the try, so the packet buffer is released on a normal return
            // and also when reading the request, the handler call, or building the reply throws.
            // The null check covers a packet that was never set.
            try
            {
                msg.Deserialize(reader);

                finished.Notify();

                mInfoHandler.NetworkBenchmarkUpload(msg.DataPacket);

                return new VoidMessage();
            }
            finally
            {
                if (msg.DataPacket != null)
                    msg.DataPacket.ReleaseBuffer();
            }
        }

        INetworkMessage SetServerEncryption(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            SetServerEncryptionMessage msg = new SetServerEncryptionMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Server, encryption setting and password go to the handler exactly as read.
            mInfoHandler.SetServerEncryption(msg.Server, msg.Encryption, msg.Password);

            return new VoidMessage();
        }

        INetworkMessage SetTubeConfiguration(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            SetTubeConfigurationMessage msg = new SetTubeConfigurationMessage();
            msg.Deserialize(reader);

            finished.Notify();

            mInfoHandler.SetTubeConfiguration(msg.TubeConfiguration);

            return new VoidMessage();
        }

        INetworkMessage UpdateLicense(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            UpdateLicenseMessage msg = new UpdateLicenseMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The license data from the request is handed to the handler, and the caller receives
            // only an empty acknowledgement.
            mInfoHandler.UpdateLicense(msg.LicenseData);

            return new VoidMessage();
        }

        INetworkMessage ExecuteAdminCommand(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            StringMessage msg = new StringMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The command text is the only input, and the handler's string output is the reply.
            // Both travel in a StringMessage.
            string result = mInfoHandler.ExecuteAdminCommand(msg.Str);
            return new StringMessage() { Str = result };
        }

        INetworkMessage GetWebadminPortAndProtocol(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage msg = new VoidMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The handler's result is placed directly in WebadminAddress, with no check in the
            // stub.
            return new WebadminAddressMessage() { WebadminAddress = mInfoHandler.GetWebadminPortAndProtocol() };
        }

        /// <summary>
        /// Bounds used by Handles. The field is not readonly, but only the constructor assigns it.
        /// </summary>
        MethodRange mMethodRange;
        /// <summary>
        /// Receives every decoded information call; assigned only in the constructor.
        /// </summary>
        Codice.CM.Interfaces.IInfoHandler mInfoHandler;
    }
}
