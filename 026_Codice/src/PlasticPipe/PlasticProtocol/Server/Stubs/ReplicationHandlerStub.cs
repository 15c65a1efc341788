/*
 * Serves the replication side of the Plastic protocol on the server by turning each incoming
 * request into a call on a replication handler. The stub claims a range of method codes, and
 * ProcessMessage routes each code to a private method. Every private method follows the same
 * order: deserialize the request message from the reader, call finished.Notify(), call the
 * handler, then wrap the result in a response message, or a VoidMessage when the handler returns
 * nothing. The handler and the method range are set once in the constructor and are the only state
 * shared by all requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using PlasticPipe.PlasticProtocol.Server.Stubs;
using PlasticPipe.PlasticProtocol.Messages;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;
using Codice.CM.Common.Replication;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    /// <summary>
    /// Adapter between the wire format and Codice.CM.Interfaces.IReplicationHandler. It holds no
    /// per-request state, so one instance can serve consecutive requests without reset.
    /// </summary>
    internal class ReplicationHandlerStub : IStub
    {
        /// <summary>
        /// Stores the handler that does the real work. It also sets the claimed range from
        /// PlasticMethods.Cancel to PlasticMethods.StartPush. Which codes fall inside depends on
        /// their values in the PlasticMethods enum, not on the cases listed in ProcessMessage.
        /// </summary>
        internal ReplicationHandlerStub(Codice.CM.Interfaces.IReplicationHandler handler)
        {
            mReplicationHandler = handler;
            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.Cancel;
            mMethodRange.End = PlasticMethods.StartPush;
        }

        /// <summary>
        /// Answers from the method range alone. A code that lies inside the range but has no case
        /// in ProcessMessage is still reported as handled, and ProcessMessage then returns null for
        /// it.
        /// </summary>
        public bool Handles(PlasticMethods method)
        {
            return mMethodRange.Contains(method);
        }

        /// <summary>
        /// Routes a method code to its private method. Two names differ from their codes:
        /// PlasticMethods.GetPackage goes to GetBigPackage, and PlasticMethods.SendPackage goes to
        /// SendBigPackage. Each called method reads its own request body from the reader, so the
        /// reader must be positioned at the start of that body.
        /// </summary>
        public INetworkMessage ProcessMessage(PlasticMethods method, PlasticBinaryReader reader, IStubReadFinished finished)
        {
            switch (method)
            {
                case PlasticMethods.Cancel:
                    return Cancel(reader, finished);
                case PlasticMethods.ContactServer:
                    return ContactServer(reader, finished);
                case PlasticMethods.FilterBranchesCandidates:
                    return FilterBranchesCandidates(reader, finished);
                case PlasticMethods.Finish:
                    return Finish(reader, finished);
                case PlasticMethods.GetBranchesCandidates:
                    return GetBranchesCandidates(reader, finished);
                case PlasticMethods.GetBranchesHeads:
                    return GetBranchesHeads(reader, finished);
                case PlasticMethods.GetChangesetsOnBranch:
                    return GetChangesetsOnBranch(reader, finished);
                case PlasticMethods.GetExistingCsets:
                    return GetExistingCsets(reader, finished);
                case PlasticMethods.GetNewObjectsInfo:
                    return GetNewObjectsInfo(reader, finished);
                case PlasticMethods.GetObjectGuid:
                    return GetObjectGuid(reader, finished);
                case PlasticMethods.GetPackage:
                    return GetBigPackage(reader, finished);
                case PlasticMethods.GetPendingChangesets:
                    return GetPendingChangesets(reader, finished);
                case PlasticMethods.GetPushedFileRevisions:
                    return GetPushedFileRevisions(reader, finished);
                case PlasticMethods.GetPushedFiles:
                    return GetPushedFiles(reader, finished);
                case PlasticMethods.GetReplicationSourcesForObjects:
                    return GetReplicationSourcesForObjects(reader, finished);
                case PlasticMethods.GetReplicationSyncStatus:
                    return GetReplicationSyncStatus(reader, finished);
                case PlasticMethods.GetStatus:
                    return GetStatus(reader, finished);
                case PlasticMethods.ImportPackage:
                    return ImportPackage(reader, finished);
                case PlasticMethods.KeepTransactionAlive:
                    return KeepTransactionAlive(reader, finished);
                case PlasticMethods.ReplicationSetObjectData:
                    return ReplicationSetObjectData(reader, finished);
                case PlasticMethods.ResolveChangeset:
                    return ResolveChangeset(reader, finished);
                case PlasticMethods.RestoreTransactionAlive:
                    return RestoreTransactionAlive(reader, finished);
                case PlasticMethods.SendPackage:
                    return SendBigPackage(reader, finished);
                case PlasticMethods.StartFetch:
                    return StartFetch(reader, finished);
                case PlasticMethods.StartGetPackage:
                    return StartGetPackage(reader, finished);
                case PlasticMethods.StartImportPackage:
                    return StartImportPackage(reader, finished);
                case PlasticMethods.StartPush:
                    return StartPush(reader, finished);
                case PlasticMethods.GetObjectIdsFromGuids:
                    return GetObjectIdsFromGuids(reader, finished);
            }

            // Reached only for codes with no case above. The caller receives null instead of a
            // message.
            return null;
        }

        /// <summary>
        /// Reads a single Guid and passes it to the handler's Cancel. The reply carries no data.
        /// </summary>
        INetworkMessage Cancel(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GuidMessage netMessage = new GuidMessage();
            netMessage.Deserialize(reader);

            // Notify is called only after the whole request has been read and before the handler
            // runs. Every method here keeps this order, so no handler work starts while the
            // request is still being read.
            finished.Notify();

            mReplicationHandler.Cancel(netMessage.Guid);

            return new VoidMessage();
        }

        /// <summary>
        /// Reads one string from a StringMessage and hands it to the handler's ContactServer. A
        /// VoidMessage is returned once the call comes back without throwing.
        /// </summary>
        INetworkMessage ContactServer(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            StringMessage netMessage = new StringMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            mReplicationHandler.ContactServer(netMessage.Str);

            return new VoidMessage();
        }

        /// <summary>
        /// Sends the client's candidate branches and repository id to the handler. The filtered set
        /// that comes back is wrapped in a SerializedBranchesCandidatesResponseMessage.
        /// </summary>
        INetworkMessage FilterBranchesCandidates(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            FilterBranchesCandidatesMessage netMessage = new FilterBranchesCandidatesMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            SerializedBranchesCandidates candidates = mReplicationHandler.FilterBranchesCandidates(
                netMessage.RepId, 
                netMessage.BranchesCandidates);

            return new SerializedBranchesCandidatesResponseMessage()
            {
                BranchesCandidates = candidates
            };
        }

        /// <summary>
        /// Reads a Guid, passes it to the handler's Finish, and replies with an empty message. Its
        /// input has the same shape as Cancel.
        /// </summary>
        INetworkMessage Finish(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GuidMessage netMessage = new GuidMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            mReplicationHandler.Finish(netMessage.Guid);

            return new VoidMessage();
        }

        /// <summary>
        /// Asks the handler for branch candidates in a repository. The request gives the branches
        /// to consider and the replication source to exclude. The reply uses the same response type
        /// as FilterBranchesCandidates.
        /// </summary>
        INetworkMessage GetBranchesCandidates(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetBranchesCandidatesMessage netMessage = new GetBranchesCandidatesMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            SerializedBranchesCandidates candidates = mReplicationHandler.GetBranchesCandidates(
                netMessage.RepId, netMessage.Branches, netMessage.ExcludedReplicationSource);

            return new SerializedBranchesCandidatesResponseMessage()
            {
                BranchesCandidates = candidates
            };
        }

        /// <summary>
        /// Gets the heads of the branches that match the request's filter in the given repository.
        /// They are returned as SerializedBranchesHeads.
        /// </summary>
        INetworkMessage GetBranchesHeads(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetBranchesHeadsMessage netMessage = new GetBranchesHeadsMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            SerializedBranchesHeads heads = mReplicationHandler.GetBranchesHeads(
                netMessage.RepId, netMessage.Filter);

            return new SerializedBranchesHeadsResponseMessage()
            {
                BranchesHeads = heads
            };
        }

        /// <summary>
        /// Looks up the changesets of one branch, identified by a Guid within the repository id.
        /// The handler's result is returned unchanged inside the response message.
        /// </summary>
        INetworkMessage GetChangesetsOnBranch(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetChangesetsOnBranchMessage netMessage = new GetChangesetsOnBranchMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            ReplicatedBranchChangesets changesets = mReplicationHandler.GetChangesetsOnBranch(
                netMessage.RepId, netMessage.Guid);

            return new ReplicatedBranchChangesetsResponseMessage()
            {
                BranchChangesets = changesets
            };
        }

        /// <summary>
        /// Passes a set of changeset Guids to the handler. It returns the Guids the handler
        /// reports, wrapped in a SerializedGuidsResponseMessage.
        /// </summary>
        INetworkMessage GetExistingCsets(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetExistingCsetsMessage netMessage = new GetExistingCsetsMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            SerializedGuids guids = mReplicationHandler.GetExistingCsets(
                netMessage.RepId, netMessage.Guids);

            return new SerializedGuidsResponseMessage()
            {
                Guids = guids
            };
        }

        /// <summary>
        /// Forwards the request's objects-info query for a repository to the handler. The handler's
        /// sync response goes back inside a response message.
        /// </summary>
        INetworkMessage GetNewObjectsInfo(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetNewObjectsInfoMessage netMessage = new GetNewObjectsInfoMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            SerializedSyncNewObjectsInfoResponse response = 
                mReplicationHandler.GetNewObjectsInfo(netMessage.RepId, netMessage.ObjectsInfoRequest);

            return new SerializedSyncNewObjectsInfoResponseResponseMessage()
            {
                ObjectsInfoResponse = response
            };
        }

        /// <summary>
        /// Maps a repository id and an object id to the object's Guid. The Guid is returned in the
        /// same GuidMessage type that carries Guids in requests.
        /// </summary>
        INetworkMessage GetObjectGuid(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetObjectGuidMessage netMessage = new GetObjectGuidMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            Guid result = mReplicationHandler.GetObjectGuid(
                netMessage.RepId, netMessage.ObjId);

            return new GuidMessage()
            {
                Guid = result
            };
        }

        /// <summary>
        /// Turns a list of Guids into object ids. The response copies the request's Version, so the
        /// reply is written in the format version the caller sent. For example, a Version 2 request
        /// gets a Version 2 reply.
        /// </summary>
        INetworkMessage GetObjectIdsFromGuids(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetObjectIdsFromGuidsMessage netMessage = new GetObjectIdsFromGuidsMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            List<long> result = mReplicationHandler.GetObjectIdsFromGuids(
                netMessage.RepId, netMessage.Guids);

            return new GetObjectIdsFromGuidsResponseMessage()
            {
                Version = netMessage.Version,
                Ids = result
            };
        }

        /// <summary>
        /// Reads one chunk of a package, identified by its Guid, starting at Offset and Size bytes
        /// long. A caller fetching a large package sends repeated requests with increasing offsets.
        /// The handler's byte array goes back as is.
        /// </summary>
        INetworkMessage GetBigPackage(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetPackageMessage netMessage = new GetPackageMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            byte[] result = mReplicationHandler.GetBigPackage(
                netMessage.Guid, netMessage.Offset, netMessage.Size);

            return new ByteArrayMessage()
            {
                ByteArray = result
            };
        }

        /// <summary>
        /// Asks the handler which changesets of the source branch are pending against the
        /// destination repository. The destination's authentication data is passed along with the
        /// request.
        /// </summary>
        INetworkMessage GetPendingChangesets(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetPendingChangesetsMessage netMessage = new GetPendingChangesetsMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            PendingChangesets pending = mReplicationHandler.GetPendingChangesets(
                netMessage.SrcRepId, netMessage.SrcBranch, netMessage.DstRepInfo, netMessage.DstAuth);

            return new PendingChangesetsResponseMessage()
            {
                PendingChangesets = pending
            };
        }

        /// <summary>
        /// Looks up the file revisions pushed under the given Guid.
        /// </summary>
        INetworkMessage GetPushedFileRevisions(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GuidMessage netMessage = new GuidMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            IList revisionsList = mReplicationHandler.GetPushedFileRevisions(netMessage.Guid);

            // The handler returns a non-generic IList. It is wrapped in a RevisionInfoArray so the
            // response message can serialize it.
            RevisionInfoArray revisions = new RevisionInfoArray(revisionsList);

            return new RevisionInfoArrayResponseMessage()
            {
                RevisionInfos = revisions
            };
        }

        /// <summary>
        /// Returns the list of pushed files for the Guid in the request, wrapped as a
        /// PushedFileListResponseMessage.
        /// </summary>
        INetworkMessage GetPushedFiles(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GuidMessage netMessage = new GuidMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            PushedFileList list = mReplicationHandler.GetPushedFiles(netMessage.Guid);

            return new PushedFileListResponseMessage()
            {
                PushedFileList = list
            };
        }

        /// <summary>
        /// Gets the replication sources for a set of object ids in a repository. The non-generic
        /// IList is passed straight into the response message without conversion.
        /// </summary>
        INetworkMessage GetReplicationSourcesForObjects(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetReplicationSourcesForObjectsMessage netMessage = new GetReplicationSourcesForObjectsMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            IList sources = mReplicationHandler.GetReplicationSourcesForObjects(netMessage.RepId, netMessage.ObjIds);

            return new ReplicationSourceInfoListResponseMessage()
            {
                ReplicationSourceList = sources
            };
        }

        /// <summary>
        /// Compares a local repository with a remote one, using the remote authentication data and
        /// the request's filter. The handler's sync status is returned.
        /// </summary>
        INetworkMessage GetReplicationSyncStatus(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetReplicationSyncStatusMessage netMessage = new GetReplicationSyncStatusMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            SerializedReplicationSyncStatus status = 
                mReplicationHandler.GetReplicationSyncStatus(
                    netMessage.RepInfo,
                    netMessage.RemoteRepInfo,
                    netMessage.RemoteAuth,
                    netMessage.Filter);

            return new SerializedReplicationSyncStatusResponseMessage()
            {
                ReplicationSyncStatus = status
            };
        }

        /// <summary>
        /// Reads an operation Guid and a Source value and returns the handler's ReplicationStatus
        /// for them.
        /// </summary>
        INetworkMessage GetStatus(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetStatusMessage netMessage = new GetStatusMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            ReplicationStatus status = mReplicationHandler.GetStatus(netMessage.Guid, netMessage.Source);

            return new ReplicationStatusResponseMessage()
            {
                ReplicationStatus = status
            };
        }

        /// <summary>
        /// Imports a package into the destination repository. The request supplies the translation
        /// mode, the translation table and a time span. The reply is empty, so success is signalled
        /// only by the absence of an exception.
        /// </summary>
        INetworkMessage ImportPackage(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ImportPackageMessage netMessage = new ImportPackageMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            mReplicationHandler.ImportPackage(
                netMessage.DstRepId, 
                netMessage.TranslationMode, 
                netMessage.TranslationTable, 
                netMessage.Timespan);

            return new VoidMessage();
        }

        /// <summary>
        /// The handler is called for every version of the request. Its return value is sent only
        /// when the version is above zero.
        /// </summary>
        INetworkMessage KeepTransactionAlive(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            KeepTransactionAliveMessage netMessage = new KeepTransactionAliveMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            int seconds = mReplicationHandler.KeepTransactionAlive();

            // Version 0 callers get an empty reply and the handler's value is dropped. For
            // example, if the handler returns 30, a Version 0 client sees nothing, while a Version
            // 1 client gets an Int32Message holding 30.
            if (netMessage.Version == 0)
                return new VoidMessage();

            return new Int32Message()
            {
                Int32 = seconds
            };
        }

        /// <summary>
        /// Stores object data under a Guid in a repository. CheckDataExists is passed through to
        /// the handler.
        /// </summary>
        INetworkMessage ReplicationSetObjectData(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ReplicationSetObjectDataMessage netMessage = new ReplicationSetObjectDataMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            // The finally block runs whether the handler returns or throws, so the data buffer is
            // released on both paths. The returned VoidMessage is built before the release.
            try
            {
                mReplicationHandler.ReplicationSetObjectData(
                    netMessage.Guid, netMessage.RepId, netMessage.Data, netMessage.CheckDataExists);

                return new VoidMessage();
            }
            finally
            {
                // Data can be null after deserialization, so the release is skipped in that case.
                if (netMessage.Data != null)
                    netMessage.Data.ReleaseBuffer();
            }
        }

        /// <summary>
        /// Resolves a changset Guid within a repository to its ReplicatedChangesetInfo, which is
        /// returned in a response message.
        /// </summary>
        INetworkMessage ResolveChangeset(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ResolveChangesetMessage netMessage = new ResolveChangesetMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            ReplicatedChangesetInfo info = mReplicationHandler.ResolveChangeset(netMessage.RepId, netMessage.Guid);

            return new ReplicatedChangesetInfoResponseMessage()
            {
                ChangesetInfo = info
            };
        }

        /// <summary>
        /// Passes the request's TimeOut to the handler's RestoreTransactionAlive and replies with
        /// an empty message.
        /// </summary>
        INetworkMessage RestoreTransactionAlive(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            RestoreTransactionAliveMessage netMessage = new RestoreTransactionAliveMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            mReplicationHandler.RestoreTransactionAlive(netMessage.TimeOut);

            return new VoidMessage();
        }

        /// <summary>
        /// Write-side counterpart of GetBigPackage. It stores the bytes in Data at Offset within
        /// the package named by the Guid, so a large package can arrive over several requests.
        /// </summary>
        INetworkMessage SendBigPackage(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            SendPackageMessage netMessage = new SendPackageMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            mReplicationHandler.SendBigPackage(netMessage.Guid, netMessage.Offset, netMessage.Data);

            return new VoidMessage();
        }

        /// <summary>
        /// Starts a fetch of a source branch into the destination repository. It uses the source
        /// authentication, the options and the translation settings. The Guid returned by the
        /// handler identifies the started operation and is sent back to the caller.
        /// </summary>
        INetworkMessage StartFetch(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            StartFetchMessage netMessage = new StartFetchMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            Guid result = 
                mReplicationHandler.StartFetch(
                    netMessage.SrcRepInfo,
                    netMessage.SrcBranchInfo,
                    netMessage.DstRepId,
                    netMessage.SrcAuth,
                    netMessage.Options,
                    netMessage.TranslationMode,
                    netMessage.TranslationTable);

            return new GuidMessage()
            {
                Guid = result
            };
        }

        /// <summary>
        /// Starts building a package for a branch of the given repository with the request's
        /// replication parameters. The Guid sent back is the value GetBigPackage requests carry to
        /// read the package.
        /// </summary>
        INetworkMessage StartGetPackage(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            StartGetPackageMessage netMessage = new StartGetPackageMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            Guid result = mReplicationHandler.StartGetPackage(
                netMessage.RepInfo, netMessage.Branch, netMessage.ReplicationParameters);

            return new GuidMessage()
            {
                Guid = result
            };
        }

        /// <summary>
        /// Starts an import into a repository and returns the handler's Guid. Its reply has the
        /// same shape as the other Start methods.
        /// </summary>
        INetworkMessage StartImportPackage(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            StartImportPackageMessage netMessage = new StartImportPackageMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            Guid result = mReplicationHandler.StartImportPackage(netMessage.RepId);

            return new GuidMessage()
            {
                Guid = result
            };
        }

        /// <summary>
        /// Starts a push from a source branch to the destination repository. FetchAcls,
        /// CheckConflicts and the translation settings are forwarded unchanged. The reply is the
        /// handler's Guid.
        /// </summary>
        INetworkMessage StartPush(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            StartPushMessage netMessage = new StartPushMessage();
            netMessage.Deserialize(reader);

            finished.Notify();

            Guid result = mReplicationHandler.StartPush(
                netMessage.SrcRepId,
                netMessage.SrcBranchInfo,
                netMessage.DstRepInfo,
                netMessage.DstAuth,
                netMessage.FetchAcls,
                netMessage.CheckConflicts,
                netMessage.TranslationMode,
                netMessage.TranslationTable);

            return new GuidMessage()
            {
                Guid = result
            };
        }

        /// <summary>
        /// Does all the replication work. This stub only converts requests and results.
        /// </summary>
        Codice.CM.Interfaces.IReplicationHandler mReplicationHandler;
        /// <summary>
        /// Set once in the constructor and read only by Handles.
        /// </summary>
        MethodRange mMethodRange;
    }
}
