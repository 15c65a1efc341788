/*
 * Serves the forwarding group of protocol methods on the server side. Handles checks a method
 * against a range whose ends are FwdContactServer and FwdTryFinish, and ProcessMessage switches on
 * the method to one private routine per method. Each routine deserializes its request message from
 * the reader, calls finished.Notify, calls the matching IForwardHandler method, and wraps the
 * outcome in a response. The setup calls (contact, certificate, encryption) answer with a
 * VoidMessage, while the Try methods answer with a bool, changeset, status or byte-array response.
 * The only state is the handler and the method range, both assigned in the constructor and
 * readonly afterwards.
 */
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    internal class ForwardHandlerStub : IStub
    {
        /// <summary>
        /// Stores the handler that receives every decoded call and builds the method range once.
        /// Handles answers from this range alone, so its two ends must stay in step with the cases
        /// listed in ProcessMessage.
        /// </summary>
        internal ForwardHandlerStub(IForwardHandler handler)
        {
            mForwardHandler = handler;
            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.FwdContactServer;
            mMethodRange.End = PlasticMethods.FwdTryFinish;
        }

        /// <summary>
        /// Lets the caller choose this stub for a method before calling ProcessMessage. The answer
        /// comes only from the range and never consults the switch.
        /// </summary>
        public bool Handles(PlasticMethods method)
        {
            return mMethodRange.Contains(method);
        }

        public INetworkMessage ProcessMessage(
            PlasticMethods method,
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            // Maps each forwarding method to its routine. For example, FwdTryCancel reads a
            // GuidMessage, passes its Guid to the handler's TryCancel, and returns the bool in a
            // BoolResponseMessage.
            switch (method)
            {
                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdContactServer:
                    return ContactServer(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdInstallServerCertificate:
                    return InstallServerCertificate(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdSetServerEncryption:
                    return SetServerEncryption(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdTryRepCommitTransaction:
                    return TryRepCommitTransaction(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdTryRepRollbackTransaction:
                    return TryRepRollbackTransaction(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdTryGetChangesetInfoByNumber:
                    return TryGetChangesetInfoByCsetNumber(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdTryExecuteAfterTrigger:
                    return TryExecuteAfterTrigger(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdTryImportPackage:
                    return TryImportPackage(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdTryGetBigPackage:
                    return TryGetBigPackage(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdTrySendBigPackage:
                    return TrySendBigPackage(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdTryReplicationSetObjectData:
                    return TryReplicationSetObjectData(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdTryGetStatus:
                    return TryGetStatus(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdTryCancel:
                    return TryCancel(reader, finished);

                case PlasticPipe.PlasticProtocol.Messages.PlasticMethods.FwdTryFinish:
                    return TryFinish(reader, finished);
            }

            // Reached for any method that has no case here, including one that Handles accepts.
            // The caller then gets null instead of a response message.
            return null;
        }

        INetworkMessage ContactServer(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            StringMessage msg = new StringMessage();
            msg.Deserialize(reader);

            // Notify comes after Deserialize has consumed the request and before the handler call.
            // Every routine keeps this order, so the handler's work runs only once the stub is
            // done with the reader.
            finished.Notify();

            // The single string in the request is the only argument. The handler call has no
            // result, so an empty VoidMessage acknowledges it.
            mForwardHandler.ContactServer(msg.Str);
            return new VoidMessage();
        }

        INetworkMessage InstallServerCertificate(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            InstallServerCertificateMessage msg = new InstallServerCertificateMessage();
            msg.Deserialize(reader);

            finished.Notify();

            mForwardHandler.InstallServerCertificate(
                msg.CertificateInfo, msg.AddToStore);

            return new VoidMessage();
        }

        INetworkMessage SetServerEncryption(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            SetServerEncryptionMessage msg = new SetServerEncryptionMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Server, encryption setting and password are passed to the handler exactly as read,
            // with no checks in the stub.
            mForwardHandler.SetServerEncryption(
                msg.Server, msg.Encryption, msg.Password);

            return new VoidMessage();
        }

        INetworkMessage TryRepCommitTransaction(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            RepCommitTransactionMessage msg = new RepCommitTransactionMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The handler's bool is the whole reply. Commit and rollback both read a transaction
            // id field and differ only in the handler method they call.
            return new BoolResponseMessage() {
                Response = mForwardHandler.TryRepCommitTransaction(msg.TrId) };
        }

        INetworkMessage TryRepRollbackTransaction(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            RepRollbackTransactionMessage msg = new RepRollbackTransactionMessage();
            msg.Deserialize(reader);

            finished.Notify();

            return new BoolResponseMessage() {
                Response = mForwardHandler.TryRepRollbackTransaction(msg.TrId) };
        }

        INetworkMessage TryGetChangesetInfoByCsetNumber(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetChangesetInfoByCsetNumberMessage msg = new GetChangesetInfoByCsetNumberMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The changeset is looked up by repository id and changeset number. Whatever
            // ChangesetInfo the handler returns is placed in the response without inspection.
            Codice.CM.Common.ChangesetInfo csetInfo = mForwardHandler.TryGetChangesetInfo(
                msg.RepId, msg.CsetNumber);

            return new ChangesetInfoResponseMessage()
            {
                CsetInfo = csetInfo
            };
        }

        INetworkMessage TryExecuteAfterTrigger(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ExecuteAfterTriggerMessage msg = new ExecuteAfterTriggerMessage();
            msg.Deserialize(reader);

            finished.Notify();

            return new BoolResponseMessage()
            {
                Response = mForwardHandler.TryExecuteAfterTrigger(msg.GUID)
            };
        }

        INetworkMessage TryImportPackage(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ImportPackageMessage msg = new ImportPackageMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // All four import fields (destination repository, translation mode, translation table
            // and timespan) go into one handler call, and its bool becomes the reply.
            return new BoolResponseMessage()
            {
                Response = mForwardHandler.TryImportPackage(
                    msg.DstRepId, msg.TranslationMode,
                    msg.TranslationTable, msg.Timespan)
            };
        }

        INetworkMessage TryGetBigPackage(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetPackageMessage msg = new GetPackageMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The Guid, Offset and Size from the request choose which bytes the handler returns.
            // That array is placed unchanged in a ByteArrayMessage.
            byte[] package = mForwardHandler.TryGetBigPackage(
                msg.Guid, msg.Offset, msg.Size);

            return new ByteArrayMessage()
            {
                ByteArray = package
            };
        }

        INetworkMessage TrySendBigPackage(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            SendPackageMessage msg = new SendPackageMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Counterpart of TryGetBigPackage: it passes the package Guid, the Offset and the data
            // chunk to the handler, which reports the outcome as a bool.
            return new BoolResponseMessage()
            {
                Response = mForwardHandler.TrySendBigPackage(
                    msg.Guid, msg.Offset, msg.Data)
            };
        }

        INetworkMessage TryReplicationSetObjectData(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ReplicationSetObjectDataMessage msg =
                new ReplicationSetObjectDataMessage();

            msg.Deserialize(reader);

            finished.Notify();

            // The finally releases the data buffer after the handler returns or throws, once the
            // response has been built. The null check covers a request whose data is absent.
            try
            {
                return new BoolResponseMessage()
                {
                    Response = mForwardHandler.TryReplicationSetObjectData(
                        msg.Guid, msg.RepId, msg.Data, msg.CheckDataExists)
                };
            }
            finally
            {
                if (msg.Data != null)
                    msg.Data.ReleaseBuffer();
            }
        }

        INetworkMessage TryGetStatus(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetStatusMessage msg =
                new GetStatusMessage();

            msg.Deserialize(reader);

            finished.Notify();

            // Status is queried by Guid and Source, and the ReplicationStatus object goes back as
            // is.
            Codice.CM.Common.Replication.ReplicationStatus status =
                mForwardHandler.TryGetStatus(msg.Guid, msg.Source);

            return new ReplicationStatusResponseMessage()
            {
                ReplicationStatus = status
            };
        }

        INetworkMessage TryCancel(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GuidMessage msg =
                new GuidMessage();

            msg.Deserialize(reader);

            finished.Notify();

            // TryCancel and TryFinish both read a GuidMessage and differ only in which handler
            // method receives the Guid.
            return new BoolResponseMessage()
            {
                Response = mForwardHandler.TryCancel(msg.Guid)
            };
        }

        INetworkMessage TryFinish(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GuidMessage msg =
                new GuidMessage();

            msg.Deserialize(reader);

            finished.Notify();

            return new BoolResponseMessage()
            {
                Response = mForwardHandler.TryFinish(msg.Guid)
            };
        }

        /// <summary>
        /// Receives every decoded forwarding call; assigned only in the constructor.
        /// </summary>
        readonly Codice.CM.Interfaces.IForwardHandler mForwardHandler;
        /// <summary>
        /// Range of methods this stub claims through Handles.
        /// </summary>
        readonly MethodRange mMethodRange;
    }
}
