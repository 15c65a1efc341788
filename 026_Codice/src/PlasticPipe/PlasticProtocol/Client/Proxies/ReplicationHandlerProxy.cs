/*
 * Client-side implementation of the replication handler interface that turns each call into a
 * remote request sent to one server. Most methods follow the same path: build a request message
 * from the arguments, create an empty response message, pass both with a PlasticMethods identifier
 * to the injected invoker, and return the field the invoker filled in the response. A few
 * convenience overloads only reshape their arguments and call another method of this class through
 * the interface. The two int-offset package methods throw instead of sending anything. StartFetch
 * is the only method that catches an exception, retrying once with an older message version. The
 * class holds only the server and invoker it was built with; no state is kept between calls.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    /// <summary>
    /// Every interface member is implemented explicitly, so callers reach these methods only
    /// through an IReplicationHandler or IPlasticProtocolProxy reference. For the same reason, the
    /// delegating overloads cast this to the interface to call their siblings.
    /// </summary>
    public class ReplicationHandlerProxy : IReplicationHandler,
        IPlasticProtocolProxy
    {
        /// <summary>
        /// Stores both collaborators as given, with no null checks. A null invoker or server fails
        /// only on the first call that uses it.
        /// </summary>
        public ReplicationHandlerProxy(PlasticServer server, IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        /// <summary>
        /// Sends the Guid in a GuidMessage and expects an empty VoidMessage back, so it returns
        /// nothing to the caller. Any failure reported by the invoker propagates unchanged.
        /// </summary>
        void Codice.CM.Interfaces.IReplicationHandler.Cancel(Guid tr)
        {
            GuidMessage request = new GuidMessage();
            request.Guid = tr;

            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.Cancel,
                request,
                response);
        }

        /// <summary>
        /// Passes the server string through unchanged in a StringMessage. This proxy does no
        /// parsing or validation of it, and nothing comes back but a VoidMessage.
        /// </summary>
        void Codice.CM.Interfaces.IReplicationHandler.ContactServer(string server)
        {
            StringMessage request = new StringMessage();
            request.Str = server;

            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.ContactServer,
                request,
                response);
        }

        /// <summary>
        /// Round-trips a candidate set: the given candidates go out with the repository id, and the
        /// candidates the server returns in the response replace them as the result.
        /// </summary>
        SerializedBranchesCandidates Codice.CM.Interfaces.IReplicationHandler.FilterBranchesCandidates(
            RepId repId,
            SerializedBranchesCandidates branchesCandidates)
        {
            FilterBranchesCandidatesMessage request = new FilterBranchesCandidatesMessage();
            request.RepId = repId;
            request.BranchesCandidates = branchesCandidates;

            SerializedBranchesCandidatesResponseMessage response = new SerializedBranchesCandidatesResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.FilterBranchesCandidates,
                request,
                response);

            return response.BranchesCandidates;
        }

        void Codice.CM.Interfaces.IReplicationHandler.Finish(Guid tr)
        {
            GuidMessage request = new GuidMessage();
            request.Guid = tr;

            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.Finish,
                request,
                response);
        }

        /// <summary>
        /// The excluded replication source Guid is forwarded as is, alongside the branch Guids and
        /// repository id. This method does not filter anything locally.
        /// </summary>
        SerializedBranchesCandidates Codice.CM.Interfaces.IReplicationHandler.GetBranchesCandidates(
            RepId repId,
            SerializedGuids branches,
            Guid excludedReplicationSource)
        {
            GetBranchesCandidatesMessage request = new GetBranchesCandidatesMessage();
            request.RepId = repId;
            request.Branches = branches;
            request.ExcludedReplicationSource = excludedReplicationSource;

            SerializedBranchesCandidatesResponseMessage response = new SerializedBranchesCandidatesResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetBranchesCandidates,
                request,
                response);

            return response.BranchesCandidates;
        }

        /// <summary>
        /// Asks for branch heads under the given filter and returns the deserialized
        /// SerializedBranchesHeads taken straight from the response.
        /// </summary>
        SerializedBranchesHeads Codice.CM.Interfaces.IReplicationHandler.GetBranchesHeads(
            RepId repId,
            BranchesFilter filter)
        {
            GetBranchesHeadsMessage request = new GetBranchesHeadsMessage();
            request.RepId = repId;
            request.Filter = filter;

            SerializedBranchesHeadsResponseMessage response = new SerializedBranchesHeadsResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetBranchesHeads,
                request,
                response);

            return response.BranchesHeads;
        }

        /// <summary>
        /// The branch Guid travels in the request's generic Guid field, next to the repository id.
        /// </summary>
        ReplicatedBranchChangesets Codice.CM.Interfaces.IReplicationHandler.GetChangesetsOnBranch(
            RepId repId,
            Guid brId)
        {
            GetChangesetsOnBranchMessage request = new GetChangesetsOnBranchMessage();
            request.RepId = repId;
            request.Guid = brId;

            ReplicatedBranchChangesetsResponseMessage response = new ReplicatedBranchChangesetsResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetChangesetsOnBranch,
                request,
                response);

            return response.BranchChangesets;
        }

        /// <summary>
        /// Sends a set of changeset Guids and returns the Guids the server puts in the response.
        /// The result is whatever the server wrote; this proxy does not compare it against the
        /// input.
        /// </summary>
        SerializedGuids Codice.CM.Interfaces.IReplicationHandler.GetExistingCsets(
            RepId repId,
            SerializedGuids csGuids)
        {
            GetExistingCsetsMessage request = new GetExistingCsetsMessage();
            request.RepId = repId;
            request.Guids = csGuids;

            SerializedGuidsResponseMessage response = new SerializedGuidsResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetExistingCsets,
                request,
                response);

            return response.Guids;
        }

        /// <summary>
        /// Request and result are both serialized objects; this method only wraps them with the
        /// repository id, so any validation happens on the server side.
        /// </summary>
        SerializedSyncNewObjectsInfoResponse Codice.CM.Interfaces.IReplicationHandler.GetNewObjectsInfo(
            RepId repId,
            SerializedSyncNewObjectsInfoRequest request)
        {
            GetNewObjectsInfoMessage message = new GetNewObjectsInfoMessage();
            message.RepId = repId;
            message.ObjectsInfoRequest = request;

            SerializedSyncNewObjectsInfoResponseResponseMessage response = new SerializedSyncNewObjectsInfoResponseResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetNewObjectsInfo,
                message,
                response);

            return response.ObjectsInfoResponse;
        }

        /// <summary>
        /// Reverse of GetObjectId: maps a numeric object id to its Guid through a GuidMessage
        /// response.
        /// </summary>
        Guid Codice.CM.Interfaces.IReplicationHandler.GetObjectGuid(
            RepId repId,
            long objId)
        {
            GetObjectGuidMessage request = new GetObjectGuidMessage();
            request.RepId = repId;
            request.ObjId = objId;

            GuidMessage response = new GuidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetObjectGuid,
                request,
                response);

            return response.Guid;
        }

        /// <summary>
        /// Single-Guid lookup built on the batch method rather than on a message of its own.
        /// </summary>
        long Codice.CM.Interfaces.IReplicationHandler.GetObjectId(
            RepId repId,
            Guid objGuid)
        {
            // Capacity 1 matches the single element added. A one-item list is also what makes
            // GetObjectIdsFromGuids select message version 0.
            List<Guid> guids = new List<Guid>(1);
            guids.Add(objGuid);

            // Returns the first id of the batch result. If the server returned an empty list, the
            // List indexer throws ArgumentOutOfRangeException.
            return ((IReplicationHandler)this).GetObjectIdsFromGuids(repId, guids)[0];
        }

        /// <summary>
        /// Unwraps the serialized container and forwards its Data list to the batch method. A null
        /// guids argument throws when Data is read.
        /// </summary>
        List<long> Codice.CM.Interfaces.IReplicationHandler.GetObjectIdsFromSerializedGuids(
            RepId repId,
            SerializedGuids guids)
        {
            return ((IReplicationHandler)this).GetObjectIdsFromGuids(repId, guids.Data);
        }

        /// <summary>
        /// Batch Guid-to-id lookup that picks the message version from the input size before
        /// sending.
        /// </summary>
        List<long> Codice.CM.Interfaces.IReplicationHandler.GetObjectIdsFromGuids(
            RepId repId,
            List<Guid> objGuids)
        {
            GetObjectIdsFromGuidsMessage request = new GetObjectIdsFromGuidsMessage();
            // Only a single-Guid request is downgraded to version 0; any other count keeps the
            // version the message is constructed with. For example, one Guid gives version 0,
            // while three Guids leave the default untouched. A null list throws here, when Count
            // is read.
            if (objGuids.Count == 1) request.Version = 0;
            request.RepId = repId;
            request.Guids = objGuids;

            GetObjectIdsFromGuidsResponseMessage response = new GetObjectIdsFromGuidsResponseMessage();
            // The response is set to whatever version the request ended up with. This keeps the
            // reply read at the version the request was written at, for both the single and the
            // batch case.
            response.Version = request.Version;

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetObjectIdsFromGuids,
                request,
                response);

            return response.Ids;
        }

        /// <summary>
        /// Int-offset variant kept only to satisfy the interface. It throws before any request is
        /// built, so callers must use GetBigPackage.
        /// </summary>
        byte[] Codice.CM.Interfaces.IReplicationHandler.GetPackage(
            Guid tr,
            int offset,
            int size)
        {
            throw new NotImplementedException(
                "GetPackage not supported from plasticprotocol. Use GetBigPackage instead.");
        }

        /// <summary>
        /// Reads one chunk of a package with a long offset. For example, an offset of 3,000,000,000
        /// fits here but not in GetPackage's int. Size stays an int, which limits the length of one
        /// chunk to what an int can express.
        /// </summary>
        byte[] Codice.CM.Interfaces.IReplicationHandler.GetBigPackage(
            Guid tr, long offset, int size)
        {
            GetPackageMessage request = new GetPackageMessage();
            request.Guid = tr;
            request.Offset = offset;
            request.Size = size;

            ByteArrayMessage response = new ByteArrayMessage();

            // The long-offset variant still travels under the PlasticMethods.GetPackage
            // identifier. The GetPackageMessage carrying the long Offset is the whole request.
            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetPackage,
                request,
                response);

            return response.ByteArray;
        }

        /// <summary>
        /// Forwards source repository, branch, destination repository and destination credentials
        /// in one message. The credentials are sent as given; this proxy does not check them.
        /// </summary>
        PendingChangesets Codice.CM.Interfaces.IReplicationHandler.GetPendingChangesets(
            RepId srcRepId,
            Guid srcBranch,
            RepositoryInfo dstRepInfo,
            SerializedCredentials dstAuth)
        {
            GetPendingChangesetsMessage request = new GetPendingChangesetsMessage();
            request.SrcRepId = srcRepId;
            request.SrcBranch = srcBranch;
            request.DstRepInfo = dstRepInfo;
            request.DstAuth = dstAuth;

            PendingChangesetsResponseMessage response = new PendingChangesetsResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetPendingChangesets,
                request,
                response);

            return response.PendingChangesets;
        }

        /// <summary>
        /// Returns a plain IList rather than the typed container, by unwrapping the response's
        /// RevisionInfos.Data.
        /// </summary>
        IList Codice.CM.Interfaces.IReplicationHandler.GetPushedFileRevisions(
            Guid tr)
        {
            GuidMessage request = new GuidMessage();
            request.Guid = tr;

            RevisionInfoArrayResponseMessage response = new RevisionInfoArrayResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetPushedFileRevisions,
                request,
                response);

            // Reads Data directly, so a response without RevisionInfos would throw
            // NullReferenceException here rather than return null.
            return response.RevisionInfos.Data;
        }

        /// <summary>
        /// Same GuidMessage request shape as GetPushedFileRevisions, but the PushedFileList is
        /// returned without unwrapping.
        /// </summary>
        PushedFileList Codice.CM.Interfaces.IReplicationHandler.GetPushedFiles(
            Guid trId)
        {
            GuidMessage request = new GuidMessage();
            request.Guid = trId;

            PushedFileListResponseMessage response = new PushedFileListResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetPushedFiles,
                request,
                response);

            return response.PushedFileList;
        }

        /// <summary>
        /// Adapter from LongArray to the IList overload: only objIds.Data is forwarded, and a null
        /// objIds throws when Data is read.
        /// </summary>
        IList Codice.CM.Interfaces.IReplicationHandler.GetReplicationSourcesForObjectsLongArray(
            RepId repId, LongArray objIds)
        {
            return ((IReplicationHandler)this).GetReplicationSourcesForObjects(repId, objIds.Data);
        }

        /// <summary>
        /// The id list is forwarded as an untyped IList. Its element type is whatever the caller
        /// supplied; this method does not convert it.
        /// </summary>
        IList Codice.CM.Interfaces.IReplicationHandler.GetReplicationSourcesForObjects(
            RepId repId,
            IList objIds)
        {
            GetReplicationSourcesForObjectsMessage request = new GetReplicationSourcesForObjectsMessage();
            request.RepId = repId;
            request.ObjIds = objIds;

            ReplicationSourceInfoListResponseMessage response = new ReplicationSourceInfoListResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetReplicationSourcesForObjects,
                request,
                response);

            return response.ReplicationSourceList;
        }

        /// <summary>
        /// Unlike most methods here, this one takes full RepositoryInfo values for both sides plus
        /// plain Credentials. All four values go into a single message.
        /// </summary>
        SerializedReplicationSyncStatus Codice.CM.Interfaces.IReplicationHandler.GetReplicationSyncStatus(
            RepositoryInfo repInfo,
            RepositoryInfo remoteRepInfo,
            Credentials remoteAuth,
            BranchesFilter filter)
        {
            GetReplicationSyncStatusMessage request = new GetReplicationSyncStatusMessage();
            request.RepInfo = repInfo;
            request.RemoteRepInfo = remoteRepInfo;
            request.RemoteAuth = remoteAuth;
            request.Filter = filter;

            SerializedReplicationSyncStatusResponseMessage response =
                new SerializedReplicationSyncStatusResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetReplicationSyncStatus,
                request,
                response);

            return response.ReplicationSyncStatus;
        }

        /// <summary>
        /// The source argument is carried into the request so the server can tell who is asking.
        /// The returned ReplicationStatus comes from the response unchanged.
        /// </summary>
        ReplicationStatus Codice.CM.Interfaces.IReplicationHandler.GetStatus(
            Guid tr,
            ReplicationStatus.RequestSource source)
        {
            GetStatusMessage request = new GetStatusMessage();
            request.Guid = tr;
            request.Source = source;

            ReplicationStatusResponseMessage response = new ReplicationStatusResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.GetStatus,
                request,
                response);

            return response.ReplicationStatus;
        }

        /// <summary>
        /// Passes translation mode, translation table and timespan straight through. None are
        /// interpreted on this side, and the method returns nothing.
        /// </summary>
        void Codice.CM.Interfaces.IReplicationHandler.ImportPackage(
            RepId dstRepId,
            EnumReplicationSEIDTranslationMode translationMode,
            SEIDTranslationTable translationTable,
            long timespan)
        {
            ImportPackageMessage request = new ImportPackageMessage();
            request.DstRepId = dstRepId;
            request.TranslationMode = translationMode;
            request.TranslationTable = translationTable;
            request.Timespan = timespan;

            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.ImportPackage,
                request,
                response);
        }

        /// <summary>
        /// Sends an empty request message. The returned int is whatever the server writes into the
        /// Int32Message response.
        /// </summary>
        int Codice.CM.Interfaces.IReplicationHandler.KeepTransactionAlive()
        {
            KeepTransactionAliveMessage request = new KeepTransactionAliveMessage();

            Int32Message response = new Int32Message();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.KeepTransactionAlive,
                request,
                response);

            return response.Int32;
        }

        /// <summary>
        /// The bCheckDataExists flag becomes the request's CheckDataExists field. The data packet
        /// goes out inside the same single request with the Guid and repository id.
        /// </summary>
        void Codice.CM.Interfaces.IReplicationHandler.ReplicationSetObjectData(
            Guid tr,
            RepId repId,
            DataPacket data,
            bool bCheckDataExists)
        {
            ReplicationSetObjectDataMessage request =
                new ReplicationSetObjectDataMessage();
            request.Guid = tr;
            request.RepId = repId;
            request.Data = data;
            request.CheckDataExists = bCheckDataExists;

            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.ReplicationSetObjectData,
                request,
                response);
        }

        /// <summary>
        /// The changeset Guid travels in the request's Guid field, and the resolved info is taken
        /// from the response's ChangesetInfo.
        /// </summary>
        ReplicatedChangesetInfo Codice.CM.Interfaces.IReplicationHandler.ResolveChangeset(
            RepId repId,
            Guid csId)
        {
            ResolveChangesetMessage request = new ResolveChangesetMessage();
            request.RepId = repId;
            request.Guid = csId;

            ReplicatedChangesetInfoResponseMessage response =
                new ReplicatedChangesetInfoResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.ResolveChangeset,
                request,
                response);

            return response.ChangesetInfo;
        }

        /// <summary>
        /// The timeout value is sent in the request's TimeOut field. This class keeps no copy of it
        /// between calls.
        /// </summary>
        void Codice.CM.Interfaces.IReplicationHandler.RestoreTransactionAlive(int originalTrTimeOut)
        {
            RestoreTransactionAliveMessage request = new RestoreTransactionAliveMessage();
            request.TimeOut = originalTrTimeOut;

            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.RestoreTransactionAlive,
                request,
                response);
        }

        /// <summary>
        /// Int-offset upload variant kept for the interface. It throws without sending anything;
        /// SendBigPackage is the supported path.
        /// </summary>
        void Codice.CM.Interfaces.IReplicationHandler.SendPackage(
            Guid tr,
            int offset,
            byte[] data)
        {
            throw new NotImplementedException(
                "SendPackage not supported from plasticprotocol. Use SendBigPackage instead.");
        }

        /// <summary>
        /// Uploads one chunk at a long offset under the PlasticMethods.SendPackage identifier.
        /// Chunk size is whatever the byte array holds.
        /// </summary>
        void Codice.CM.Interfaces.IReplicationHandler.SendBigPackage(
            Guid tr,
            long offset,
            byte[] data)
        {
            SendPackageMessage request = new SendPackageMessage();
            request.Guid = tr;
            request.Offset = offset;
            request.Data = data;

            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.SendPackage,
                request,
                response);
        }

        /// <summary>
        /// Compatibility overload: the single ACL flag becomes FetchOptions.FetchAcls or None. A
        /// fetch started here never asks for Hydrate or NoData, so the version fallback below can
        /// always be taken.
        /// </summary>
        Guid Codice.CM.Interfaces.IReplicationHandler.StartFetch(
            RepositoryInfo srcRepInfo,
            BranchInfo srcBranchInfo,
            RepId dstRepId,
            SerializedCredentials srcAuth,
            bool bFetchAcLs,
            EnumReplicationSEIDTranslationMode translationMode,
            SEIDTranslationTable translationTable)
        {
            return ((IReplicationHandler)this).StartFetch(
                srcRepInfo, srcBranchInfo, dstRepId, srcAuth,
                bFetchAcLs ? FetchOptions.FetchAcls : FetchOptions.None,
                translationMode, translationTable);
        }

        /// <summary>
        /// Sends StartFetch at the message's default version first and, if the server rejects that
        /// version, sends it again at version 0. The returned Guid is read from whichever response
        /// succeeded.
        /// </summary>
        Guid Codice.CM.Interfaces.IReplicationHandler.StartFetch(
            RepositoryInfo srcRepInfo,
            BranchInfo srcBranchInfo,
            RepId dstRepId,
            SerializedCredentials srcAuth,
            FetchOptions options,
            EnumReplicationSEIDTranslationMode translationMode,
            SEIDTranslationTable translationTable)
        {
            StartFetchMessage request = new StartFetchMessage();
            request.SrcRepInfo = srcRepInfo;
            request.SrcBranchInfo = srcBranchInfo;
            request.DstRepId = dstRepId;
            request.SrcAuth = srcAuth;
            request.Options = options;
            request.TranslationMode = translationMode;
            request.TranslationTable = translationTable;

            // Declared outside the try so both the first attempt and the fallback can assign it.
            GuidMessage response;

            try
            {
                // A fresh GuidMessage for each attempt keeps the retry from reading anything the
                // failed invoke may have written.
                response = new GuidMessage();

                mInvokeMethod.Invoke(mServer,
                    PlasticMethods.StartFetch,
                    request,
                    response);
                return response.Guid;
            }
            catch (MethodVersion.MethodVersionNotSupportedException)
            {
                // Runs only when the server rejects the current StartFetch version. The older
                // version has no way to express Hydrate or NoData, so those requests fail here
                // with the server's URL rather than silently fetching something different from
                // what was asked.
                if ((options & FetchOptions.Hydrate) == FetchOptions.Hydrate)
                    throw new CmException("HYDRATE_NOT_SUPPORTED", new object[] { mServer.OriginalUrl });
                // Worked case: with options set to FetchAcls plus NoData, the first check passes
                // and this one throws. With only FetchAcls, both checks pass and the retry goes
                // ahead.
                if ((options & FetchOptions.NoData) == FetchOptions.NoData)
                    throw new CmException("FETCH_WITH_NO_DATA_NOT_SUPPORTED", new object[] { mServer.OriginalUrl });
                // The same request object is reused with only its version lowered. All fields set
                // above, including Options, are sent again.
                request.Version = 0;
                response = new GuidMessage();

                // A second failure, including another version rejection, is not caught and
                // propagates to the caller.
                mInvokeMethod.Invoke(mServer,
                    PlasticMethods.StartFetch,
                    request,
                    response);
                return response.Guid;
            }
        }

        /// <summary>
        /// Sends repository info, branch Guid and replication parameters, and returns the Guid the
        /// server puts in the response.
        /// </summary>
        Guid Codice.CM.Interfaces.IReplicationHandler.StartGetPackage(
            RepositoryInfo repInfo,
            Guid branch,
            ReplicationParameters replicationParameters)
        {
            StartGetPackageMessage request = new StartGetPackageMessage();
            request.RepInfo = repInfo;
            request.Branch = branch;
            request.ReplicationParameters = replicationParameters;

            GuidMessage response = new GuidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.StartGetPackage,
                request,
                response);

            return response.Guid;
        }

        /// <summary>
        /// Only the repository id is sent; the returned Guid comes straight from the response.
        /// </summary>
        Guid Codice.CM.Interfaces.IReplicationHandler.StartImportPackage(
            RepId repId)
        {
            StartImportPackageMessage request = new StartImportPackageMessage();
            request.RepId = repId;

            GuidMessage response = new GuidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.StartImportPackage,
                request,
                response);

            return response.Guid;
        }

        /// <summary>
        /// Unlike StartFetch, push has no version fallback. Any version rejection from the invoker
        /// reaches the caller unchanged.
        /// </summary>
        Guid Codice.CM.Interfaces.IReplicationHandler.StartPush(
            RepId srcRepId,
            BranchInfo srcBranchInfo,
            RepositoryInfo dstRepInfo,
            SerializedCredentials dstAuth,
            bool bFetchAcLs,
            bool bCheckConflicts,
            EnumReplicationSEIDTranslationMode translationMode,
            SEIDTranslationTable translationTable)
        {
            StartPushMessage request = new StartPushMessage();
            request.SrcRepId = srcRepId;
            request.SrcBranchInfo = srcBranchInfo;
            request.DstRepInfo = dstRepInfo;
            request.DstAuth = dstAuth;
            // Push carries the ACL choice as a plain bool field rather than a FetchOptions value,
            // so Hydrate and NoData have no way to reach this request.
            request.FetchAcls = bFetchAcLs;
            request.CheckConflicts = bCheckConflicts;
            request.TranslationMode = translationMode;
            request.TranslationTable = translationTable;

            GuidMessage response = new GuidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.StartPush,
                request,
                response);

            return response.Guid;
        }

        /// <summary>
        /// Exposes the same invoker instance this proxy sends every request through, so callers
        /// share its transport rather than getting a copy.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        /// <summary>
        /// Target passed to every Invoke call. StartFetch also reads its OriginalUrl to build the
        /// error text for unsupported options.
        /// </summary>
        PlasticServer mServer;
        /// <summary>
        /// Transport that serializes each request, calls the server and fills the response object
        /// passed to it.
        /// </summary>
        IInvokeMethod mInvokeMethod;
    }
}
