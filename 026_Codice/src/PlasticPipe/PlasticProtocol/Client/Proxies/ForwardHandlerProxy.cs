/*
 * Client proxy that turns each IForwardHandler member into a remote call. Each method packs its
 * arguments into a request message and creates an empty response message of the matching type. It
 * hands both, with the target server and a PlasticMethods identifier, to the shared IInvokeMethod,
 * then reads its result from the response object once Invoke returns. Invoke is therefore relied
 * on to fill the response object in place. The server and the invoker are set once in the
 * constructor and used by every call, and the invoker is also exposed through
 * IPlasticProtocolProxy.
 */
using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    /// <summary>
    /// Holds no state beyond the target server and the invoker, so the calls are independent of
    /// each other and can be made in any order.
    /// </summary>
    public class ForwardHandlerProxy : IForwardHandler, IPlasticProtocolProxy
    {
        /// <summary>
        /// Neither argument is checked here; whatever is passed is used as given on every later
        /// call.
        /// </summary>
        public ForwardHandlerProxy(
            PlasticServer server, IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        /// <summary>
        /// The server name is only message content: the call itself always goes to mServer, which
        /// receives the name as its input.
        /// </summary>
        void IForwardHandler.ContactServer(string server)
        {
            StringMessage input = new StringMessage();
            input.Str = server;

            // An empty VoidMessage is still built because Invoke takes a response object on every
            // call, even when nothing comes back.
            VoidMessage output = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdContactServer, input, output);
        }

        void IForwardHandler.InstallServerCertificate(
            PlasticCertInfo cert, bool addToStore)
        {
            InstallServerCertificateMessage input = 
                new InstallServerCertificateMessage();
            input.CertificateInfo = cert;
            input.AddToStore = addToStore;

            VoidMessage output = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdInstallServerCertificate, 
                input, output);
        }

        /// <summary>
        /// Server, encryption type and password go into the message exactly as given; this proxy
        /// does no encoding or checking of them.
        /// </summary>
        void IForwardHandler.SetServerEncryption(
            string server, EnumCompressionType encryption, string password)
        {
            SetServerEncryptionMessage input = new SetServerEncryptionMessage();
            input.Server = server;
            input.Encryption = encryption;
            input.Password = password;

            VoidMessage output = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdSetServerEncryption, input, output);
        }

        /// <summary>
        /// Commit and rollback build different message types and use different method identifiers
        /// but both return the boolean read from a BoolResponseMessage.
        /// </summary>
        bool IForwardHandler.TryRepCommitTransaction(System.Guid trId)
        {
            RepCommitTransactionMessage input = 
                new RepCommitTransactionMessage();
            input.TrId = trId;

            BoolResponseMessage output = new BoolResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdTryRepCommitTransaction,
                input, output);

            // The result is whatever Invoke wrote into the response object, not a value computed
            // locally.
            return output.Response;
        }

        bool IForwardHandler.TryRepRollbackTransaction(System.Guid trId)
        {
            RepRollbackTransactionMessage input = 
                new RepRollbackTransactionMessage();
            input.TrId = trId;

            BoolResponseMessage output = new BoolResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdTryRepRollbackTransaction,
                input, output);

            return output.Response;
        }

        /// <summary>
        /// Looks a changeset up by repository id and changeset number; the returned ChangesetInfo
        /// is read from the response message as it stands.
        /// </summary>
        ChangesetInfo IForwardHandler.TryGetChangesetInfo(RepId repId, long csNumber)
        {
            GetChangesetInfoByCsetNumberMessage input = 
                new GetChangesetInfoByCsetNumberMessage();
            input.RepId = repId;
            input.CsetNumber = csNumber;

            ChangesetInfoResponseMessage output = 
                new ChangesetInfoResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdTryGetChangesetInfoByNumber,
                input, output);

            return output.CsetInfo;
        }

        /// <summary>
        /// The transaction id is stored in the message's GUID field, unlike the other transaction
        /// calls, which use TrId or Guid.
        /// </summary>
        bool IForwardHandler.TryExecuteAfterTrigger(System.Guid trId)
        {
            ExecuteAfterTriggerMessage input = 
                new ExecuteAfterTriggerMessage();
            input.GUID = trId;

            BoolResponseMessage output = new BoolResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdTryExecuteAfterTrigger,
                input, output);

            return output.Response;
        }

        /// <summary>
        /// All four arguments, including the translation table, are copied into the message fields
        /// without checks.
        /// </summary>
        bool IForwardHandler.TryImportPackage(
            RepId dstRepId, 
            EnumReplicationSEIDTranslationMode translationMode,
            SEIDTranslationTable translationTable, long timespan)
        {
            ImportPackageMessage input = 
                new ImportPackageMessage();
            input.DstRepId = dstRepId;
            input.TranslationMode = translationMode;
            input.TranslationTable = translationTable;
            input.Timespan = timespan;

            BoolResponseMessage output = new BoolResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdTryImportPackage,
                input, output);

            return output.Response;
        }

        /// <summary>
        /// Offset and size pass through unchanged, so any range limits are up to the invoked side;
        /// the bytes returned are those left in the ByteArrayMessage.
        /// </summary>
        byte[] IForwardHandler.TryGetBigPackage(
            System.Guid tr, long offset, int size)
        {
            GetPackageMessage input = new GetPackageMessage();
            input.Guid = tr;
            input.Offset = offset;
            input.Size = size;

            ByteArrayMessage output = new ByteArrayMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdTryGetBigPackage,
                input, output);

            return output.ByteArray;
        }

        /// <summary>
        /// Mirrors TryGetBigPackage, with the data sent in the request and only a boolean coming
        /// back.
        /// </summary>
        bool IForwardHandler.TrySendBigPackage(
            System.Guid tr, long offset, byte[] data)
        {
            SendPackageMessage input = new SendPackageMessage();
            input.Guid = tr;
            input.Offset = offset;
            input.Data = data;

            BoolResponseMessage output = new BoolResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdTrySendBigPackage,
                input, output);

            return output.Response;
        }

        bool IForwardHandler.TryReplicationSetObjectData(
            System.Guid tr, RepId repId, DataPacket data, bool bCheckDataExists)
        {
            ReplicationSetObjectDataMessage input = 
                new ReplicationSetObjectDataMessage();
            input.Guid = tr;
            input.RepId = repId;
            input.Data = data;
            input.CheckDataExists = bCheckDataExists;

            BoolResponseMessage output = new BoolResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdTryReplicationSetObjectData,
                input, output);

            return output.Response;
        }

        /// <summary>
        /// The request source travels with the transaction id, and the status object is read from
        /// the ReplicationStatusResponseMessage.
        /// </summary>
        ReplicationStatus IForwardHandler.TryGetStatus(System.Guid tr, 
            ReplicationStatus.RequestSource source)
        {
            GetStatusMessage input = new GetStatusMessage();
            input.Guid = tr;
            input.Source = source;

            ReplicationStatusResponseMessage output = 
                new ReplicationStatusResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdTryGetStatus,
                input, output);

            return output.ReplicationStatus;
        }

        /// <summary>
        /// TryCancel and TryFinish send the same GuidMessage; only the PlasticMethods value tells
        /// them apart, so that identifier alone decides which operation runs.
        /// </summary>
        bool IForwardHandler.TryCancel(System.Guid tr)
        {
            GuidMessage input = new GuidMessage();
            input.Guid = tr;

            BoolResponseMessage output = new BoolResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdTryCancel,
                input, output);

            return output.Response;
        }

        bool IForwardHandler.TryFinish(System.Guid tr)
        {
            GuidMessage input = new GuidMessage();
            input.Guid = tr;

            BoolResponseMessage output = new BoolResponseMessage();

            mInvokeMethod.Invoke(
                mServer, PlasticMethods.FwdTryFinish,
                input, output);

            return output.Response;
        }

        /// <summary>
        /// Returns the same invoker given to the constructor, so other code can issue calls through
        /// the same channel.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        /// <summary>
        /// Target of every call made by this proxy; assigned only in the constructor.
        /// </summary>
        PlasticServer mServer;

        IInvokeMethod mInvokeMethod;
    }
}
