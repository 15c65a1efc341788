/*
 * Dispatches server-side protocol requests for a block of PlasticMethods ids to an IItemHandler
 * and turns each result into a network response message. A caller first asks Handles whether a
 * method id belongs to the range set in the constructor, then calls ProcessMessage, whose switch
 * picks one private handler per id. Every handler follows the same sequence: create the matching
 * request message, deserialize it from the reader, call finished.Notify, pass the request's fields
 * to the item handler, and wrap what comes back in a response message. Handlers whose item-handler
 * call returns nothing answer with a VoidMessage, and a few copy the request's Version into the
 * response. The only state is the method range and the item handler, both assigned only in the
 * constructor, and no handler catches exceptions, so failures from deserialization or from the
 * item handler propagate to the caller of ProcessMessage.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    /// <summary>
    /// Between calls the instance holds only its two fields, and handlers only read them. Each
    /// ProcessMessage call works with the reader and callback passed in, so nothing from one
    /// request carries over into the next.
    /// </summary>
    internal class ItemHandlerStub : IStub
    {
        /// <summary>
        /// Fixes the range of method ids this stub claims and keeps the item handler that every
        /// operation delegates to. The handler is stored as given with no null check, so a null
        /// handler shows up only when the first request is processed, as a NullReferenceException
        /// inside that handler method.
        /// </summary>
        internal ItemHandlerStub(IItemHandler handler)
        {
            mItemHandler = handler;

            // Only these two bounds are given to MethodRange. Which ids reach this stub is
            // therefore decided by MethodRange.Contains from Begin and End, not by the switch in
            // ProcessMessage. A case added to the switch is reachable only if Contains accepts its
            // id.
            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.GetRevisionInfo;
            mMethodRange.End = PlasticMethods.TryUnregisterPurgeRequest;
        }

        /// <summary>
        /// Answers from the range alone and never consults the switch, so a true result does not
        /// guarantee that ProcessMessage has a case for the id.
        /// </summary>
        public bool Handles(PlasticMethods method)
        {
            return mMethodRange.Contains(method);
        }

        /// <summary>
        /// Runs the handler chosen for method. That handler reads its request from reader and calls
        /// finished.Notify once the read is complete. Returns the handler's response message, or
        /// null when no case matches.
        /// </summary>
        public INetworkMessage ProcessMessage(
            PlasticMethods method,
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            // A few cases route to handlers whose names differ from the method id.
            // GetChangesetInfoByNumber goes to GetChangesetInfoByCsetNumber,
            // GetChangesetsInfoByGuid to GetChangesetsInfoByGuids, GetChangesetsInfoByNumber to
            // GetChangesetsInfoByCsetNumber, and LockItems to LockExtendedItems.
            switch (method)
            {
                case PlasticMethods.GetRevisionInfo:
                    return GetRevisionInfo(reader, finished);
                case PlasticMethods.GetRevisionsInfo:
                    return GetRevisionsInfo(reader, finished);
                case PlasticMethods.GetObjectData:
                    return GetObjectData(reader, finished);
                case PlasticMethods.GetObjectsData:
                    return GetObjectsData(reader, finished);
                case PlasticMethods.SetObjectData:
                    return SetObjectData(reader, finished);
                case PlasticMethods.SetObjectsData:
                    return SetObjectsData(reader, finished);
                case PlasticMethods.RemoveFilesData:
                    return RemoveFilesData(reader, finished);
                case PlasticMethods.GetRevisionChildren:
                    return GetRevisionChildren(reader, finished);
                case PlasticMethods.TryCheckIn:
                    return TryCheckIn(reader, finished);
                case PlasticMethods.CheckIn:
                    return CheckIn(reader, finished);
                case PlasticMethods.CheckInChangedTree:
                    return CheckInChangedTree(reader, finished);
                case PlasticMethods.GetRevisionHistory:
                    return GetRevisionHistory(reader, finished);
                case PlasticMethods.GetRevisionTree:
                    return GetRevisionTree(reader, finished);
                case PlasticMethods.GetItemInfo:
                    return GetItemInfo(reader, finished);
                case PlasticMethods.GetLastItemNames:
                    return GetLastItemNames(reader, finished);
                case PlasticMethods.ChangeRevisionType:
                    return ChangeRevisionType(reader, finished);
                case PlasticMethods.GetBranchExplorer:
                    return GetBranchExplorer(reader, finished);
                case PlasticMethods.ExecuteSimpleQuery:
                    return ExecuteSimpleQuery(reader, finished);
                case PlasticMethods.ExecuteSimpleQueries:
                    return ExecuteSimpleQueries(reader, finished);
                case PlasticMethods.ExecuteQuery:
                    return ExecuteQuery(reader, finished);
                case PlasticMethods.ResolveRevSpec:
                    return ResolveRevSpec(reader, finished);
                case PlasticMethods.UpdateObject:
                    return UpdateObject(reader, finished);
                case PlasticMethods.GetChangesetInfoByNumber:
                    return GetChangesetInfoByCsetNumber(reader, finished);
                case PlasticMethods.GetChangesetInfoByGuid:
                    return GetChangesetInfoByGuid(reader, finished);
                case PlasticMethods.CalculateMerge:
                    return CalculateMerge(reader, finished);
                case PlasticMethods.MergeTo:
                    return MergeTo(reader, finished);
                case PlasticMethods.GetAnnotate:
                    return GetAnnotate(reader, finished);
                case PlasticMethods.GetAnnotateGraphForBranchDifferences:
                    return GetAnnotateGraphForBranchDifferences(reader, finished);
                case PlasticMethods.GetAnnotateGraphForChangesetDifferences:
                    return GetAnnotateGraphForChangesetDifferences(reader, finished);
                case PlasticMethods.ArchiveData:
                    return ArchiveData(reader, finished);
                case PlasticMethods.UnarchiveData:
                    return UnarchiveData(reader, finished);
                case PlasticMethods.GetFirstChangesetOnBranch:
                    return GetFirstChangesetOnBranch(reader, finished);
                case PlasticMethods.GetParentChangesetForBranch:
                    return GetParentChangesetForBranch(reader, finished);
                case PlasticMethods.GetLastChangesetOnBranch:
                    return GetLastChangesetOnBranch(reader, finished);
                case PlasticMethods.GetNewestChangesetForRepository:
                    return GetNewestChangesetForRepository(reader, finished);
                case PlasticMethods.GetChangesetTree:
                    return GetChangesetTree(reader, finished);
                case PlasticMethods.GetChangesetCloakedTree:
                    return GetChangesetCloakedTree(reader, finished);
                case PlasticMethods.GetLastChangesetTreeOnBranch:
                    return GetLastChangesetTreeOnBranch(reader, finished);
                case PlasticMethods.GetLastChangesetCloakedTreeOnBranch:
                    return GetLastChangesetCloakedTreeOnBranch(reader, finished);
                case PlasticMethods.GetChangesetTreeForRevision:
                    return GetChangesetTreeForRevision(reader, finished);
                case PlasticMethods.GetChangesetTreeForRevisionByRevSpec:
                    return GetChangesetTreeForRevisionByRevSpec(reader, finished);
                case PlasticMethods.GetChangesetCloakedTreeForRevisionByRevSpec:
                    return GetChangesetCloakedTreeForRevisionByRevSpec(reader, finished);
                case PlasticMethods.GetPartialChangesetTree:
                    return GetPartialChangesetTree(reader, finished);
                case PlasticMethods.GetNewRepositoryIds:
                    return GetNewRepositoryIds(reader, finished);
                case PlasticMethods.Diff:
                    return Diff(reader, finished);
                case PlasticMethods.DiffWithChanges:
                    return DiffWithChanges(reader, finished);
                case PlasticMethods.SubtreeDiff:
                    return SubtreeDiff(reader, finished);
                case PlasticMethods.MoveChangeset:
                    return MoveChangeset(reader, finished);
                case PlasticMethods.DeleteChangeset:
                    return DeleteChangeset(reader, finished);
                case PlasticMethods.ResetRepositoryDateIfEmpty:
                    return ResetRepositoryDateIfEmpty(reader, finished);
                case PlasticMethods.GetChangesetsInfoByGuid:
                    return GetChangesetsInfoByGuids(reader, finished);
                case PlasticMethods.GetChangesetsInfoByNumber:
                    return GetChangesetsInfoByCsetNumber(reader, finished);
                case PlasticMethods.GetNotMergedHeadsOnBranch:
                    return GetNotMergedHeadsOnBranch(reader, finished);
                case PlasticMethods.GetUnlinkedFromBaseChangesets:
                    return GetUnlinkedFromBaseChangesets(reader, finished);
                case PlasticMethods.GetMergeLinks:
                    return GetMergeLinks(reader, finished);
                case PlasticMethods.GetChangesetTreeForVirtualRevision:
                    return GetChangesetTreeForVirtualRevision(reader, finished);
                case PlasticMethods.GetObjectGuids:
                    return GetObjectGuids(reader, finished);
                case PlasticMethods.GetLockRule:
                    return GetLockRule(reader, finished);
                case PlasticMethods.AddLockRule:
                    return AddLockRule(reader, finished);
                case PlasticMethods.LockItems:
                    return LockExtendedItems(reader, finished);
                case PlasticMethods.EditLockedItems:
                    return EditLockedItems(reader, finished);
                case PlasticMethods.GetRevisionMerges:
                    return GetRevisionMerges(reader, finished);
                case PlasticMethods.ListBindingsFiles:
                    return ListBindingsFiles(reader, finished);
                case PlasticMethods.DownloadBindingsFiles:
                    return DownloadBindingsFiles(reader, finished);
                case PlasticMethods.UploadBindingsFile:
                    return UploadBindingsFile(reader, finished);
                case PlasticMethods.RegisterPurgeRequest:
                    return RegisterPurgeRequest(reader, finished);
                case PlasticMethods.GetPurgeReport:
                    return GetPurgeReport(reader, finished);
                case PlasticMethods.GetPurgeHistory:
                    return GetPurgeHistory(reader, finished);
                case PlasticMethods.TryExecutePurge:
                    return TryExecutePurge(reader, finished);
                case PlasticMethods.TryUnregisterPurgeRequest:
                    return TryUnregisterPurgeRequest(reader, finished);
            }

            // Reached for any id that no case matches, including one that Handles accepted. On
            // this path nothing has been read from reader and finished.Notify has not been called,
            // so the caller gets null with the request bytes still unconsumed.
            return null;
        }

        /// <summary>
        /// Shows the pattern every handler below repeats: deserialize the full request, signal that
        /// reading is done, call the item handler, then wrap its result.
        /// </summary>
        INetworkMessage GetRevisionInfo(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetRevisionInfoMessage msgRequest = new GetRevisionInfoMessage();
            // Deserialize consumes this request's fields from the reader. If it throws,
            // finished.Notify is skipped and the exception leaves ProcessMessage.
            msgRequest.Deserialize(reader);
            // Called only after the request has been read completely and before the item handler
            // runs. Every handler in this class keeps this order, and none touches reader after
            // Notify, so the item-handler work happens with the read already signalled as
            // finished.
            finished.Notify();

            // Looks up a single revision by repository id and revision id. Whatever the handler
            // returns, null included, goes into the response without being checked.
            RevisionInfo revInfo = mItemHandler.GetRevisionInfo(
                msgRequest.RepId, msgRequest.RevisionId);

            return new RevisionInfoResponseMessage()
            {
                RevisionInfo = revInfo
            };
        }

        /// <summary>
        /// Batch form of GetRevisionInfo. The whole RevisionIds collection goes to the handler in
        /// one call, and the returned RevisionInfoArray is sent back as it is.
        /// </summary>
        INetworkMessage GetRevisionsInfo(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetRevisionsInfoMessage msgRequest = new GetRevisionsInfoMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            RevisionInfoArray revInfos = mItemHandler.GetRevisionsInfo(
                msgRequest.RepId, msgRequest.RevisionIds);

            return new RevisionInfoArrayResponseMessage()
            {
                RevisionInfos = revInfos
            };
        }

        /// <summary>
        /// Fetches the stored data of one object, selected by repository, object id, data type and
        /// segment, as a DataPacket. GetObjectsData and DownloadBindingsFiles reply with the same
        /// DataPacketMessage type.
        /// </summary>
        INetworkMessage GetObjectData(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetObjectDataMessage msgRequest = new GetObjectDataMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            DataPacket dataPkt = mItemHandler.GetObjectData(
                msgRequest.RepId, msgRequest.ObjId, msgRequest.DataType, msgRequest.Segment);

            return new DataPacketMessage()
            {
                DataPacket = dataPkt
            };
        }

        /// <summary>
        /// Plural form of GetObjectData. Revision ids, types and segments go to the handler as
        /// separate collections in a single call, and the handler returns one DataPacket that
        /// covers the whole request.
        /// </summary>
        INetworkMessage GetObjectsData(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetObjectsDataMessage message = new GetObjectsDataMessage();
            message.Deserialize(reader);
            finished.Notify();

            DataPacket dataPacket = mItemHandler.GetObjectsData(
                message.RepId, message.RevIds, message.Types, message.Segments);

            return new DataPacketMessage()
            {
                DataPacket = dataPacket
            };
        }

        /// <summary>
        /// Write counterpart of GetObjectData: stores Data for one object and segment. The empty
        /// VoidMessage reply only tells the client that the handler returned without throwing.
        /// </summary>
        INetworkMessage SetObjectData(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            SetObjectDataMessage msgRequest = new SetObjectDataMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.SetObjectData(
                msgRequest.RepId, msgRequest.ObjId, msgRequest.Data, msgRequest.Segment);

            return new VoidMessage();
        }

        /// <summary>
        /// Stores data for several objects in one handler call, with ObjIds, Data and Segments
        /// passed through as read. Like SetObjectData, it replies with an empty VoidMessage.
        /// </summary>
        INetworkMessage SetObjectsData(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            SetObjectsDataMessage msgRequest = new SetObjectsDataMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.SetObjectsData(
                msgRequest.RepId, msgRequest.ObjIds, msgRequest.Data, msgRequest.Segments);

            return new VoidMessage();
        }

        /// <summary>
        /// Passes the repository id and object ids to the handler for removal. The empty reply
        /// carries no count or per-object status, so partial results are not reported to the
        /// client.
        /// </summary>
        INetworkMessage RemoveFilesData(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            RemoveFilesDataMessage msgRequest = new RemoveFilesDataMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.RemoveFilesData(
                msgRequest.RepId, msgRequest.ObjIds);

            return new VoidMessage();
        }

        /// <summary>
        /// Lists the children of one directory revision. The ChildItem array from the handler is
        /// sent back as the response.
        /// </summary>
        INetworkMessage GetRevisionChildren(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetRevisionChildrenMessage msgRequest = new GetRevisionChildrenMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            ChildItem[] childItems = mItemHandler.GetRevisionChildren(
                msgRequest.RepId, msgRequest.DirectoryRevisionId);

            return new ChildItemArrayResponseMessage()
            {
                ChildItems = childItems
            };
        }

        /// <summary>
        /// Takes the same repository, branch and changed tree as CheckInChangedTree but calls
        /// TryCheckIn. It returns the array of CheckinException objects the handler produces, not a
        /// CheckInResult, so problems come back as data rather than as a thrown exception from this
        /// stub.
        /// </summary>
        INetworkMessage TryCheckIn(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            TryCheckInMessage msgRequest = new TryCheckInMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            CheckinException[] checkInExceptions = mItemHandler.TryCheckIn(
                msgRequest.RepId,
                msgRequest.BranchId,
                msgRequest.ChangedTree,
                msgRequest.TryCiSource);

            return new CheckInExceptionArrayResponseMessage()
            {
                CheckInExceptionArray = checkInExceptions
            };
        }

        /// <summary>
        /// Checks in by root revision id. Both check-in handlers call the same CheckIn name on the
        /// item handler, and the overload is chosen by the type of the third argument: here
        /// RootRevId, and in CheckInChangedTree the ChangedTree.
        /// </summary>
        INetworkMessage CheckIn(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CheckInMessage msgRequest = new CheckInMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            CheckInResult ciResult = mItemHandler.CheckIn(
                    msgRequest.RepId,
                    msgRequest.BranchId,
                    msgRequest.RootRevId,
                    msgRequest.CiSource);

            return new CheckInResultResponseMessage()
            {
                CheckInResult = ciResult
            };
        }

        /// <summary>
        /// Check-in variant that sends the changed tree itself instead of a root revision id. It
        /// shares the CheckInResultResponseMessage reply type with CheckIn, so a client cannot tell
        /// the two apart from the response shape.
        /// </summary>
        INetworkMessage CheckInChangedTree(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CheckInChangedTreeMessage msgRequest = new CheckInChangedTreeMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            CheckInResult ciResult = mItemHandler.CheckIn(
                    msgRequest.RepId,
                    msgRequest.BranchId,
                    msgRequest.ChangedTree,
                    msgRequest.CiSource);

            return new CheckInResultResponseMessage()
            {
                CheckInResult = ciResult
            };
        }

        /// <summary>
        /// Returns the history of one item as a HistoryBase array.
        /// </summary>
        INetworkMessage GetRevisionHistory(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetRevisionHistoryMessage msgRequest = new GetRevisionHistoryMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            HistoryBase[] history = mItemHandler.GetRevisionHistory(
                    msgRequest.RepId, msgRequest.ItemId);

            // The request's Version is copied into the response. GetRevisionTree below builds the
            // same response type without setting Version.
            return new HistoryBaseArrayResponseMessage()
            {
                Version = msgRequest.Version,
                History = history
            };
        }

        /// <summary>
        /// Returns a HistoryBase array for one item, like GetRevisionHistory, but calls the
        /// handler's GetRevisionTree.
        /// </summary>
        INetworkMessage GetRevisionTree(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetRevisionTreeMessage msgRequest = new GetRevisionTreeMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            HistoryBase[] history = mItemHandler.GetRevisionTree(
                    msgRequest.RepId,
                    msgRequest.ItemId);

            // Version is not assigned here, so the response keeps whatever value
            // HistoryBaseArrayResponseMessage starts with, unlike GetRevisionHistory, which copies
            // it from the request.
            var result = new HistoryBaseArrayResponseMessage();
            result.History = history;

            return result;
        }

        /// <summary>
        /// Looks up one item by repository and item id and wraps the ItemInfo in a response.
        /// </summary>
        INetworkMessage GetItemInfo(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetItemInfoMessage msgRequest = new GetItemInfoMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            ItemInfo itemInfo = mItemHandler.GetItemInfo(
                    msgRequest.RepId, msgRequest.ItemId);

            return new ItemInfoResponseMessage()
            {
                ItemInfo = itemInfo
            };
        }

        /// <summary>
        /// Sends all item ids to the handler in one call and returns its string array unchanged
        /// inside a StringArrayResponseMessage.
        /// </summary>
        INetworkMessage GetLastItemNames(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetLastItemNamesMessage msgRequest = new GetLastItemNamesMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            string[] lastNames = mItemHandler.GetLastItemNames(
                    msgRequest.RepId, msgRequest.ItemIds);

            return new StringArrayResponseMessage()
            {
                Response = lastNames
            };
        }

        /// <summary>
        /// Changes the revision type of an item through the handler. The reply is empty, so the
        /// client learns only that no exception was raised.
        /// </summary>
        INetworkMessage ChangeRevisionType(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ChangeRevisionTypeMessage msgRequest = new ChangeRevisionTypeMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.ChangeRevisionType(
                    msgRequest.RepId,
                    msgRequest.ItemId,
                    msgRequest.RevisionType);

            return new VoidMessage();
        }

        /// <summary>
        /// Requests branch explorer data for a time window given as UTC tick values. The handler is
        /// called inside the object initializer, so if it throws, no response object is built.
        /// </summary>
        INetworkMessage GetBranchExplorer(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetBranchExplorerMessage msgRequest = new GetBranchExplorerMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            return new BranchExplorerDataResponseMessage()
            {
                BranchExplorerData = mItemHandler.GetBranchExplorer(
                    msgRequest.RepId,
                    msgRequest.UtcStartTicks,
                    msgRequest.UtcEndTicks)
            };
        }

        /// <summary>
        /// Runs one query whose result comes back untyped as object. The response is tagged with
        /// the query's ObjectType taken from the request, not found by inspecting the result, so
        /// the tag always matches what was asked for even when the result is null.
        /// </summary>
        INetworkMessage ExecuteSimpleQuery(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ExecuteSimpleQueryMessage msgRequest = new ExecuteSimpleQueryMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            object queryResult = mItemHandler.ExecuteSimpleQuery(
                        msgRequest.RepId, msgRequest.Query);

            return new QueryResultResponseMessage()
            {
                QueryResultType = msgRequest.Query.ObjectType,
                QueryResult = queryResult
            };
        }

        /// <summary>
        /// Batch form that calls the array overload of ExecuteSimpleQuery with parallel RepIds and
        /// Queries arrays. It returns an array of results alongside an array of type tags.
        /// </summary>
        INetworkMessage ExecuteSimpleQueries(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ExecuteSimpleQueriesMessage msgRequest = new ExecuteSimpleQueriesMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            object[] queryResults = mItemHandler.ExecuteSimpleQuery(
                        msgRequest.RepIds, msgRequest.Queries);

            QueryResultArrayResponseMessage arrayResponseMessage = new QueryResultArrayResponseMessage();
            // The tag array is sized by the number of results, not the number of queries. It
            // relies on the handler returning exactly one result per query in query order: with
            // three queries and three results, tag 1 is Queries[1].ObjectType and describes
            // QueryResults[1].
            arrayResponseMessage.QueryResultTypes = new EnumQueryObjectType[queryResults.Length];

            // Copies each query's ObjectType into the same index as its result, so tags and
            // results stay aligned position by position in the response.
            for (int i = 0; i < arrayResponseMessage.QueryResultTypes.Length; i++)
            {
                arrayResponseMessage.QueryResultTypes[i] = msgRequest.Queries[i].ObjectType;
            }

            arrayResponseMessage.QueryResults = queryResults;

            return arrayResponseMessage;
        }

        /// <summary>
        /// Runs a query whose result is expected to be a DataSet.
        /// </summary>
        INetworkMessage ExecuteQuery(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ExecuteQueryMessage msgRequest = new ExecuteQueryMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            // The as cast turns any result that is not a DataSet, and a null result, into null, so
            // the client receives a null QueryResult instead of an exception.
            DataSet dataSet = mItemHandler.ExecuteQuery(
                        msgRequest.RepId, msgRequest.Query) as DataSet;

            return new ExecuteQueryResultResponseMessage()
            {
                QueryResult = dataSet
            };
        }

        /// <summary>
        /// Resolves a revision specification within a repository and returns it as a RevisionInfo,
        /// using the same response type as GetRevisionInfo.
        /// </summary>
        INetworkMessage ResolveRevSpec(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ResolveRevSpecMessage msgRequest = new ResolveRevSpecMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            RevisionInfo revInfo = mItemHandler.ResolveRevSpec(
                        msgRequest.RepId, msgRequest.Spec);

            return new RevisionInfoResponseMessage()
            {
                RevisionInfo = revInfo
            };
        }

        /// <summary>
        /// Passes a RepObjectInfo to the handler for update in the given repository. The reply is
        /// empty.
        /// </summary>
        INetworkMessage UpdateObject(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            UpdateObjectMessage msgRequest = new UpdateObjectMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.UpdateObject(
                    msgRequest.RepId,
                    msgRequest.RepObjectInfo);

            return new VoidMessage();
        }

        /// <summary>
        /// Looks up one changeset by its number. The handler's GetChangesetInfo is overloaded, and
        /// this call picks the overload by the type of CsetNumber.
        /// </summary>
        INetworkMessage GetChangesetInfoByCsetNumber(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetChangesetInfoByCsetNumberMessage msgRequest = new GetChangesetInfoByCsetNumberMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            ChangesetInfo cInfo = mItemHandler.GetChangesetInfo(
                    msgRequest.RepId,
                    msgRequest.CsetNumber);

            return new ChangesetInfoResponseMessage()
            {
                CsetInfo = cInfo
            };
        }

        /// <summary>
        /// Same lookup keyed by GUID instead of number. It calls the other GetChangesetInfo
        /// overload and uses the same ChangesetInfoResponseMessage reply.
        /// </summary>
        INetworkMessage GetChangesetInfoByGuid(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetChangesetInfoByGuidMessage msgRequest = new GetChangesetInfoByGuidMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            ChangesetInfo cInfo = mItemHandler.GetChangesetInfo(
                            msgRequest.RepId,
                            msgRequest.GUID);

            return new ChangesetInfoResponseMessage()
            {
                CsetInfo = cInfo
            };
        }

        /// <summary>
        /// Looks up several changesets by GUID in one handler call.
        /// </summary>
        INetworkMessage GetChangesetsInfoByGuids(
          PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetChangesetsInfoByGuidMessage msgRequest = new GetChangesetsInfoByGuidMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            IList<ChangesetInfo> cInfos = mItemHandler.GetChangesetsInfo(
                            msgRequest.RepId,
                            msgRequest.GUIDS);

            // The handler's IList must actually be a List<ChangesetInfo>, or null, which casts to
            // null. Any other IList implementation makes this explicit cast throw
            // InvalidCastException before the response is returned.
            return new ChangesetInfoListResponseMessage()
            {
                ChangesetsInfo = (List<ChangesetInfo>)cInfos
            };
        }

        /// <summary>
        /// Looks up several changesets by number. The same List&lt;ChangesetInfo&gt; cast rule
        /// applies to the handler's result.
        /// </summary>
        INetworkMessage GetChangesetsInfoByCsetNumber(
          PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetChangesetsInfoByCsetNumberMessage msgRequest = new GetChangesetsInfoByCsetNumberMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            IList<ChangesetInfo> cInfos = mItemHandler.GetChangesetsInfo(
                            msgRequest.RepId,
                            msgRequest.CsetNumbers);

            return new ChangesetInfoListResponseMessage()
            {
                ChangesetsInfo = (List<ChangesetInfo>)cInfos
            };
        }

        /// <summary>
        /// Computes a merge from the request's MergeSource without a repository id argument. The
        /// handler receives only the merge source.
        /// </summary>
        INetworkMessage CalculateMerge(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CalculateMergeMessage msgRequest = new CalculateMergeMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            MergeResult mergeResult = mItemHandler.CalculateMerge(msgRequest.MergeSource);

            return new MergeResultResponseMessage()
            {
                Version = (byte)(msgRequest.Version == 0 ? 0 : 1),
                MergeResult = mergeResult
            };
        }

        /// <summary>
        /// Performs a merge from MergeSource with a comment and returns the MergeToResult.
        /// </summary>
        INetworkMessage MergeTo(
           PlasticBinaryReader reader, IStubReadFinished finished)
        {
            MergeToMessage msgRequest = new MergeToMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            MergeToResult mergeToResult = mItemHandler.MergeTo(msgRequest.MergeSource, msgRequest.Comment);

            return new MergeToResultResponseMessage()
            {
                Version = msgRequest.Version,
                MergeToResult = mergeToResult
            };
        }

        /// <summary>
        /// Builds annotate data for the revision described by the request's RevisionInfo. The
        /// handler takes that object directly, with no separate repository id.
        /// </summary>
        INetworkMessage GetAnnotate(
           PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetAnnotateMessage msgRequest = new GetAnnotateMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            AnnotateNode annotate = mItemHandler.GetAnnotate(msgRequest.RevisionInfo);

            return new AnnotateNodeResponseMessage()
            {
                Node = annotate
            };
        }

        /// <summary>
        /// Annotate graph limited to differences on a branch, identified by repository, branch,
        /// item and revision ids. It uses the same AnnotateNodeResponseMessage reply as
        /// GetAnnotate.
        /// </summary>
        INetworkMessage GetAnnotateGraphForBranchDifferences(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetAnnotateGraphForBranchDifferencesMessage msgRequest = new GetAnnotateGraphForBranchDifferencesMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            AnnotateNode annotate = mItemHandler.GetAnnotateGraphForBranchDifferences(msgRequest.RepId, msgRequest.BranchId, msgRequest.ItemId, msgRequest.RevId);

            return new AnnotateNodeResponseMessage()
            {
                Node = annotate
            };
        }

        /// <summary>
        /// Same as the branch variant but scoped by a changeset id instead of a branch id.
        /// </summary>
        INetworkMessage GetAnnotateGraphForChangesetDifferences(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetAnnotateGraphForChangesetDifferencesMessage msgRequest = new GetAnnotateGraphForChangesetDifferencesMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            AnnotateNode annotate = mItemHandler.GetAnnotateGraphForChangesetDifferences(msgRequest.RepId, msgRequest.CsetId, msgRequest.ItemId, msgRequest.RevId);

            return new AnnotateNodeResponseMessage()
            {
                Node = annotate
            };
        }

        /// <summary>
        /// Passes repository, segments, volume, comment and base file name to the handler's
        /// ArchiveData. The reply is empty.
        /// </summary>
        INetworkMessage ArchiveData(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ArchiveDataMessage msgRequest = new ArchiveDataMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.ArchiveData(msgRequest.RepId, msgRequest.Segments, msgRequest.Volume, msgRequest.Comment, msgRequest.BaseFileName);

            return new VoidMessage();
        }

        /// <summary>
        /// Passes the repository id and a set of revision ids to the handler's UnarchiveData. The
        /// reply is empty.
        /// </summary>
        INetworkMessage UnarchiveData(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            UnarchiveDataMessage msgRequest = new UnarchiveDataMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.UnarchiveData(msgRequest.RepId, msgRequest.RevIds);

            return new VoidMessage();
        }

        /// <summary>
        /// Returns the first changeset on a branch as a single ChangesetInfo.
        /// </summary>
        INetworkMessage GetFirstChangesetOnBranch(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetFirstChangesetOnBranchMessage msgRequest = new GetFirstChangesetOnBranchMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            ChangesetInfo cInfo = mItemHandler.GetFirstChangesetOnBranch(msgRequest.RepId, msgRequest.BranchId);

            return new ChangesetInfoResponseMessage()
            {
                CsetInfo = cInfo
            };
        }

        /// <summary>
        /// Returns the parent changeset recorded for a branch.
        /// </summary>
        INetworkMessage GetParentChangesetForBranch(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetParentChangesetForBranchMessage msgRequest = new GetParentChangesetForBranchMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            ChangesetInfo cInfo = mItemHandler.GetParentChangesetForBranch(msgRequest.RepId, msgRequest.BranchId);

            return new ChangesetInfoResponseMessage()
            {
                CsetInfo = cInfo
            };
        }

        /// <summary>
        /// Returns the last changeset on a branch. It follows the same read, Notify, call sequence,
        /// and the blank line before Notify changes nothing.
        /// </summary>
        INetworkMessage GetLastChangesetOnBranch(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            var msgRequest = new GetLastChangesetOnBranchMessage();
            msgRequest.Deserialize(reader);

            finished.Notify();

            ChangesetInfo cInfo = mItemHandler.GetLastChangesetOnBranch(msgRequest.RepId, msgRequest.BranchId);

            return new ChangesetInfoResponseMessage()
            {
                CsetInfo = cInfo
            };
        }

        /// <summary>
        /// Returns the newest changeset of a repository. Only RepId is read from the request.
        /// </summary>
        INetworkMessage GetNewestChangesetForRepository(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetNewestChangesetForRepositoryMessage msgRequest = new GetNewestChangesetForRepositoryMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            ChangesetInfo cInfo = mItemHandler.GetNewestChangesetForRepository(msgRequest.RepId);

            return new ChangesetInfoResponseMessage()
            {
                CsetInfo = cInfo
            };
        }

        /// <summary>
        /// Returns the tree of a changeset, chosen by number, below CmPath, shaped by TreeOptions.
        /// </summary>
        INetworkMessage GetChangesetTree(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetChangesetTreeMessage msgRequest = new GetChangesetTreeMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            SerializedTreeNode treeNode = mItemHandler.GetChangesetTree(
                    msgRequest.RepId, msgRequest.CsetNumber, msgRequest.CmPath, msgRequest.TreeOptions);

            return new SerializedTreeNodeResponseMessage()
            {
                TreeNode = treeNode
            };
        }

        /// <summary>
        /// Cloaked variant of GetChangesetTree. It also passes the cloaked rules, mount path and
        /// cloaked options, and replies with the same SerializedTreeNode type.
        /// </summary>
        INetworkMessage GetChangesetCloakedTree(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetChangesetCloakedTreeMessage msgRequest = new GetChangesetCloakedTreeMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            SerializedTreeNode treeNode = mItemHandler.GetChangesetCloakedTree(
                        msgRequest.RepId, msgRequest.CsetNumber, msgRequest.CmPath,
                        msgRequest.TreeOptions, msgRequest.CloakedRules, msgRequest.MountPath, msgRequest.CloakedOptions);

            return new SerializedTreeNodeResponseMessage()
            {
                TreeNode = treeNode
            };
        }

        /// <summary>
        /// Tree of the last changeset on a branch. It returns SerializedSelectorContent rather than
        /// a SerializedTreeNode, so it uses a different response message than the other tree
        /// handlers.
        /// </summary>
        INetworkMessage GetLastChangesetTreeOnBranch(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetLastChangesetTreeOnBranchMessage msgRequest =
                new GetLastChangesetTreeOnBranchMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            SerializedSelectorContent selectorContent =
                mItemHandler.GetLastChangesetTreeOnBranch(
                    msgRequest.RepId, msgRequest.BranchId,
                    msgRequest.CmPath, msgRequest.TreeOptions);

            return new SerializedSelectorContentResponseMessage()
            {
                SelectorContent = selectorContent
            };
        }

        /// <summary>
        /// Cloaked variant of GetLastChangesetTreeOnBranch. It adds the three cloaking arguments
        /// and keeps the SerializedSelectorContent reply.
        /// </summary>
        INetworkMessage GetLastChangesetCloakedTreeOnBranch(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetLastChangesetCloakedTreeOnBranchMessage msgRequest =
                new GetLastChangesetCloakedTreeOnBranchMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            SerializedSelectorContent selectorContent =
                mItemHandler.GetLastChangesetCloakedTreeOnBranch(
                    msgRequest.RepId, msgRequest.BranchId,
                    msgRequest.CmPath, msgRequest.TreeOptions,
                    msgRequest.CloakedRules, msgRequest.MountPath, msgRequest.CloakedOptions);

            return new SerializedSelectorContentResponseMessage()
            {
                SelectorContent = selectorContent
            };
        }

        /// <summary>
        /// Returns the changeset tree for a revision given by id, shaped by Options.
        /// </summary>
        INetworkMessage GetChangesetTreeForRevision(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetChangesetTreeForRevisionMessage msgRequest = new GetChangesetTreeForRevisionMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            SerializedTreeNode treeNode = mItemHandler.GetChangesetTreeForRevision(
                  msgRequest.RepId, msgRequest.RevId, msgRequest.Options);

            return new SerializedTreeNodeResponseMessage()
            {
                TreeNode = treeNode
            };
        }

        /// <summary>
        /// Same as GetChangesetTreeForRevision, but the revision is given as a revision spec
        /// instead of an id.
        /// </summary>
        INetworkMessage GetChangesetTreeForRevisionByRevSpec(
          PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetChangesetTreeForRevisionByRevSpecMessage msgRequest = new GetChangesetTreeForRevisionByRevSpecMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            SerializedTreeNode treeNode = mItemHandler.GetChangesetTreeForRevisionByRevSpec(
                msgRequest.RepId, msgRequest.RevSpec, msgRequest.Options);

            return new SerializedTreeNodeResponseMessage()
            {
                TreeNode = treeNode
            };
        }

        /// <summary>
        /// Cloaked variant that takes a revision spec. It also passes CmPath and TreeOptions along
        /// with the cloaked rules, mount path and cloaked options.
        /// </summary>
        INetworkMessage GetChangesetCloakedTreeForRevisionByRevSpec(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetChangesetCloakedTreeForRevisionByRevSpecMessage msgRequest = new GetChangesetCloakedTreeForRevisionByRevSpecMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            SerializedTreeNode treeNode = mItemHandler.GetChangesetCloakedTreeForRevisionByRevSpec(
                      msgRequest.RepId, msgRequest.RevSpec, msgRequest.CmPath,
                      msgRequest.TreeOptions, msgRequest.CloakedRules, msgRequest.MountPath, msgRequest.CloakedOptions);

            return new SerializedTreeNodeResponseMessage()
            {
                TreeNode = treeNode
            };
        }

        /// <summary>
        /// Returns a partial tree for a changeset. Only repository and changeset ids are passed,
        /// with no path or options.
        /// </summary>
        INetworkMessage GetPartialChangesetTree(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetPartialChangesetTreeMessage msgRequest = new GetPartialChangesetTreeMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            SerializedTreeNode treeNode = mItemHandler.GetPartialChangesetTree(
                    msgRequest.RepId, msgRequest.CsetId);

            return new SerializedTreeNodeResponseMessage()
            {
                TreeNode = treeNode
            };
        }

        /// <summary>
        /// Asks the handler for Size new repository ids. The result is a non-generic IList placed
        /// directly in the response, with no cast or count check.
        /// </summary>
        INetworkMessage GetNewRepositoryIds(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetNewRepositoryIdsMessage msgRequest = new GetNewRepositoryIdsMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            IList newRepIds = mItemHandler.GetNewRepositoryIds(msgRequest.RepId, msgRequest.Size);

            return new NewRepositoryIdsResponseMessage()
            {
                NewRepositoryIds = newRepIds
            };
        }

        /// <summary>
        /// Diffs two changesets in one repository according to Flags.
        /// </summary>
        INetworkMessage Diff(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            DiffMessage msgRequest = new DiffMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            DiffResult diffResult = mItemHandler.Diff(
                    msgRequest.RepId,
                    msgRequest.SrcCsetId,
                    msgRequest.DstCsetId,
                    msgRequest.Flags);

            return new DiffResultResponseMessage()
            {
                DiffResult = diffResult
            };
        }

        /// <summary>
        /// Diff that also passes changed trees for both the source and destination sides, plus
        /// cloaked info. It shares the DiffResultResponseMessage reply with Diff and SubtreeDiff.
        /// </summary>
        INetworkMessage DiffWithChanges(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            DiffWithChangesMessage msgRequest = new DiffWithChangesMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            DiffResult diffResult = mItemHandler.DiffWithChanges(
                    msgRequest.RepId,
                    msgRequest.SrcCsetId,
                    msgRequest.DstCsetId,
                    msgRequest.SrcChangedTree,
                    msgRequest.DstChangedTree,
                    msgRequest.Flags,
                    msgRequest.CloakedInfo);

            return new DiffResultResponseMessage()
            {
                DiffResult = diffResult
            };
        }

        /// <summary>
        /// Diff limited to the subtree at CmPath between the source and destination changesets.
        /// </summary>
        INetworkMessage SubtreeDiff(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            SubTreeDiffMessage msgRequest = new SubTreeDiffMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            DiffResult diffResult = mItemHandler.SubtreeDiff(
                 msgRequest.RepId,
                 msgRequest.SrcCsetId,
                 msgRequest.DstCsetId,
                 msgRequest.CmPath,
                 msgRequest.Flags);

            return new DiffResultResponseMessage()
            {
                DiffResult = diffResult
            };
        }

        /// <summary>
        /// Moves a changeset to another branch through the handler. The reply is empty.
        /// </summary>
        INetworkMessage MoveChangeset(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            MoveChangesetMessage msgRequest = new MoveChangesetMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.MoveChangeset(
                    msgRequest.RepId,
                    msgRequest.ChangesetId,
                    msgRequest.BranchId);

            return new VoidMessage();
        }

        /// <summary>
        /// Deletes a changeset and reports the handler's boolean outcome in a BoolResponseMessage,
        /// so a refused deletion reaches the client as false rather than as an exception from this
        /// stub.
        /// </summary>
        INetworkMessage DeleteChangeset(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            DeleteChangesetMessage msgRequest = new DeleteChangesetMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            bool succeed = mItemHandler.DeleteChangeset(
                        msgRequest.RepId, msgRequest.ChangesetId);

            return new BoolResponseMessage()
            {
                Response = succeed
            };
        }

        /// <summary>
        /// Passes a UTC tick value to the handler along with the repository id. Whether the date is
        /// actually reset is decided by the handler, and the reply is empty either way.
        /// </summary>
        INetworkMessage ResetRepositoryDateIfEmpty(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ResetRepositoryDateIfEmptyMessage msgRequest = new ResetRepositoryDateIfEmptyMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.ResetRepositoryDateIfEmpty(
                    msgRequest.RepId, msgRequest.UtcTimeTicks);

            return new VoidMessage();
        }

        /// <summary>
        /// Returns the heads on a branch that are not merged, as a changeset list.
        /// </summary>
        INetworkMessage GetNotMergedHeadsOnBranch(
           PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetNotMergedHeadsOnBranchMessage msgRequest = new GetNotMergedHeadsOnBranchMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            var cInfos = mItemHandler.GetNotMergedHeadsOnBranch(
                            msgRequest.RepId, msgRequest.BranchId);

            // The same List<ChangesetInfo> cast rule as the batch changeset lookups applies to
            // this result.
            return new ChangesetInfoListResponseMessage()
            {
                ChangesetsInfo = (List<ChangesetInfo>)cInfos
            };
        }

        /// <summary>
        /// Passes base changesets and heads to the handler and returns the changesets it reports as
        /// unlinked from the base. The result is cast to List&lt;ChangesetInfo&gt; under the same
        /// rule.
        /// </summary>
        INetworkMessage GetUnlinkedFromBaseChangesets(
           PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetUnlinkedFromBaseChangesetMessage msgRequest = new GetUnlinkedFromBaseChangesetMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            var cInfos = mItemHandler.GetUnlinkedFromBaseChangesets(
                            msgRequest.RepId, msgRequest.BaseCsets, msgRequest.Heads);

            return new ChangesetInfoListResponseMessage()
            {
                ChangesetsInfo = (List<ChangesetInfo>)cInfos
            };
        }

        /// <summary>
        /// Returns merge links from the given UTC tick value onward. The handler's result is
        /// assigned directly with no cast.
        /// </summary>
        INetworkMessage GetMergeLinks(
           PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetMergeLinksMessage msgRequest = new GetMergeLinksMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            var mergeInfos = mItemHandler.GetMergeLinks(
                    msgRequest.RepId, msgRequest.FromUtcTicks);

            return new MergeLinkListResponseMessage()
            {
                MergeLinks = mergeInfos
            };
        }

        /// <summary>
        /// Returns a tree for an item within a merge source, with no repository id argument.
        /// </summary>
        INetworkMessage GetChangesetTreeForVirtualRevision(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetChangesetTreeForVirtualRevisionMessage msgRequest = new GetChangesetTreeForVirtualRevisionMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            SerializedTreeNode treeNode = mItemHandler.GetChangesetTreeForVirtualRevision(
                        msgRequest.MergeSource, msgRequest.ItemId);

            return new SerializedTreeNodeResponseMessage()
            {
                TreeNode = treeNode
            };
        }

        /// <summary>
        /// Maps object ids to GUIDs in one handler call and returns the Guid array unchanged.
        /// </summary>
        INetworkMessage GetObjectGuids(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetObjectGuidsMessage msgRequest = new GetObjectGuidsMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            Guid[] result = mItemHandler.GetObjectGuids(msgRequest.RepId, msgRequest.ObjIds);

            return new GuidArrayResponseMessage()
            {
                GUIDs = result
            };
        }

        /// <summary>
        /// Reads the lock rule by repository name, not repository id, unlike the neighbouring lock
        /// handlers.
        /// </summary>
        INetworkMessage GetLockRule(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetLockRuleMessage msgRequest = new GetLockRuleMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            LockRule result = mItemHandler.GetLockRule(msgRequest.RepName);

            return new LockRuleResponseMessage()
            {
                Version = msgRequest.Version,
                LockRule = result
            };
        }

        /// <summary>
        /// Adds a lock rule and passes DryRun through to the handler. The empty reply is the same
        /// whether or not DryRun is set.
        /// </summary>
        INetworkMessage AddLockRule(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            AddLockRuleMessage msgRequest = new AddLockRuleMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.AddLockRule(msgRequest.RepId, msgRequest.NewRule, msgRequest.DryRun);

            return new VoidMessage();
        }

        /// <summary>
        /// Locks items described by LockSource with the given options. Only an empty reply comes
        /// back.
        /// </summary>
        INetworkMessage LockExtendedItems(
           PlasticBinaryReader reader, IStubReadFinished finished)
        {
            LockExtendedItemsMessage msgRequest = new LockExtendedItemsMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.LockExtendedItems(msgRequest.RepId, msgRequest.LockSource, msgRequest.Options);

            return new VoidMessage();
        }

        /// <summary>
        /// Applies EditLockType to the given locked items on a branch. The reply is empty.
        /// </summary>
        INetworkMessage EditLockedItems(
           PlasticBinaryReader reader, IStubReadFinished finished)
        {
            EditLockedItemsMessage msgRequest = new EditLockedItemsMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.EditLockedItems(msgRequest.RepId, msgRequest.BranchId, msgRequest.LockItems, msgRequest.EditLockType);

            return new VoidMessage();
        }

        /// <summary>
        /// Returns the merges recorded for an object, filtered by object type and merge change
        /// type, as SerializedRevisionMerges.
        /// </summary>
        INetworkMessage GetRevisionMerges(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetRevisionMergesMessage msgRequest = new GetRevisionMergesMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            SerializedRevisionMerges result = mItemHandler.GetRevisionMerges(msgRequest.RepId, msgRequest.ObjId,
                msgRequest.ObjectType, msgRequest.MergeChangeType);

            return new SerializedRevisionMergesResponseMessage()
            {
                RevisionMerges = result
            };
        }

        /// <summary>
        /// Lists the bindings files of a repository together with their sizes.
        /// </summary>
        INetworkMessage ListBindingsFiles(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ListBindingFilesMessage msgRequest = new ListBindingFilesMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            List<FileWithSize> filesWithSize = mItemHandler.ListBindingsFiles(
                    msgRequest.RepId);

            return new FileWithSizeListResponseMessage()
            {
                FilesWithSize = filesWithSize
            };
        }

        /// <summary>
        /// Stores one bindings file sent in the request. The reply is empty.
        /// </summary>
        INetworkMessage UploadBindingsFile(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            UploadBindingsFileMessage msgRequest = new UploadBindingsFileMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            mItemHandler.UploadBindingsFile(
                msgRequest.RepId, msgRequest.File);

            return new VoidMessage();
        }

        /// <summary>
        /// Returns the named bindings files as one DataPacket, using the same reply type as
        /// GetObjectData.
        /// </summary>
        INetworkMessage DownloadBindingsFiles(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            DownloadBindingsFilesMessage msgRequest = new DownloadBindingsFilesMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            DataPacket dataPkt = mItemHandler.DownloadBindingsFiles(
                msgRequest.RepId, msgRequest.FileNames);

            return new DataPacketMessage()
            {
                DataPacket = dataPkt
            };
        }

        /// <summary>
        /// Registers a purge request for the given file types and returns the request's Guid in a
        /// GuidMessage.
        /// </summary>
        INetworkMessage RegisterPurgeRequest(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            RegisterPurgeRequestMessage msgRequest = new RegisterPurgeRequestMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            Guid purgeRequest = mItemHandler.RegisterPurgeRequest(msgRequest.RepId, msgRequest.FileTypes);

            return new GuidMessage()
            {
                Guid = purgeRequest
            };
        }

        /// <summary>
        /// Takes a Guid and reports whether the handler unregistered that purge request.
        /// </summary>
        INetworkMessage TryUnregisterPurgeRequest(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            // The request is read as a GuidMessage, the same type RegisterPurgeRequest uses for
            // its reply, so the wire shape of the registered Guid and of this request is
            // identical.
            GuidMessage msgRequest = new GuidMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            bool succeed = mItemHandler.TryUnregisterPurgeRequest(msgRequest.Guid);

            return new BoolResponseMessage()
            {
                Response = succeed
            };
        }

        /// <summary>
        /// Builds a purge report from a purge id and options. No repository id is read here.
        /// </summary>
        INetworkMessage GetPurgeReport(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetPurgeReportMessage msgRequest = new GetPurgeReportMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            Codice.CM.Common.Purge.PurgeReport result = mItemHandler.GetPurgeReport(
                msgRequest.PurgeId, msgRequest.Options);

            return new PurgeReportMessage()
            {
                PurgeReport = result
            };
        }

        /// <summary>
        /// Pages through purge history using Start, Limit, Sort and Options, with no repository id.
        /// </summary>
        INetworkMessage GetPurgeHistory(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetPurgeHistoryMessage msgRequest = new GetPurgeHistoryMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            Codice.CM.Common.Purge.PurgeHistoryResult result = mItemHandler.GetPurgeHistory(
                msgRequest.Start, msgRequest.Limit, msgRequest.Sort, msgRequest.Options);

            return new PurgeHistoryResultMessage()
            {
                HistoryResult = result
            };
        }

        /// <summary>
        /// Reads a Guid in the same GuidMessage form as TryUnregisterPurgeRequest and returns the
        /// handler's boolean result. False is an answer, not an error.
        /// </summary>
        INetworkMessage TryExecutePurge(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GuidMessage msgRequest = new GuidMessage();
            msgRequest.Deserialize(reader);
            finished.Notify();

            bool succeed = mItemHandler.TryExecutePurge(msgRequest.Guid);

            return new BoolResponseMessage()
            {
                Response = succeed
            };
        }

        /// <summary>
        /// Set once in the constructor and read only by Handles.
        /// </summary>
        MethodRange mMethodRange;
        /// <summary>
        /// Receives every request after deserialization. Set once in the constructor, and its
        /// exceptions are not caught anywhere in this class.
        /// </summary>
        IItemHandler mItemHandler;
    }
}
