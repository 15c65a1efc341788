/*
 * Serves the branch requests of the binary protocol on the server side by handing each one to an
 * IBranchHandler. A dispatcher asks Handles whether a method belongs here, then calls
 * ProcessMessage, which picks a private method by enum value. Each private method follows one
 * order: deserialize the request message from the reader, call finished.Notify(), call the
 * handler, and wrap the result in a response message. The handler and the method range are set
 * once in the constructor and only read afterwards.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    // ATTENTION WHEN MODIFYING THIS, MAKE SURE THE ORDER IN MESSAGES.PlasticMethodsl!!!

    class BranchHandlerStub : IStub
    {
        /// <summary>
        /// The handler is stored as given and never checked for null, so a null handler fails only
        /// on the first request that reaches it.
        /// </summary>
        internal BranchHandlerStub(IBranchHandler handler)
        {
            mBranchHandler = handler;

            // The range ends at CreateBranch and IsBranchEmpty and depends on the order of the
            // PlasticMethods enum. A new branch method declared outside these two ends is not
            // claimed by Handles, even if ProcessMessage has a case for it.
            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.CreateBranch;
            mMethodRange.End = PlasticMethods.IsBranchEmpty;
        }

        /// <summary>
        /// Routing depends only on the range check, not on the switch below. An enum value inside
        /// the range that has no case here is still claimed, and ProcessMessage then returns null
        /// for it.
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
            // Null is returned only from the default branch. Operations that return nothing still
            // send a VoidMessage, so a caller can tell a finished call apart from an unknown
            // method.
            switch (method)
            {
            case PlasticMethods.CreateBranch:
                return CreateBranch(reader, finished);

            case PlasticMethods.CreateBranchWithUtcTicks:
                return CreateBranchWithUtcTicks(reader, finished);

            case PlasticMethods.CheckBranchExists:
                return CheckBranchExists(reader, finished);

            case PlasticMethods.DeleteBranch:
                return DeleteBranch(reader, finished);

            case PlasticMethods.RenameBranch:
                return RenameBranch(reader, finished);

            case PlasticMethods.GetBranchInfoByGuid:
                return GetBranchInfoByGuid(reader, finished);

            case PlasticMethods.GetBranchInfoById:
                return GetBranchInfoById(reader, finished);

            case PlasticMethods.GetBranchInfos:
                return GetBranchInfos(reader, finished);

            case PlasticMethods.GetBranchInfoByName:
                return GetBranchInfoByName(reader, finished);

            case PlasticMethods.GetBranchList:
                return GetBranchList(reader, finished);

            case PlasticMethods.GetBranchHistory:
                return GetBranchHistory(reader, finished);

            case PlasticMethods.GetMainBranch:
                return GetMainBranch(reader, finished);

            case PlasticMethods.UpdateBranchHead:
                return UpdateBranchHead(reader, finished);

            case PlasticMethods.IsBranchEmpty:
                return IsBranchEmpty(reader, finished);

            default:
                return null;
            }
        }

        /// <summary>
        /// The request is read in full before Notify, and the reader is not used after it. Only
        /// then does the handler run, so the notification marks that the request has been consumed
        /// and not that the work is done.
        /// </summary>
        INetworkMessage CreateBranch(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CreateBranchMessage message = new CreateBranchMessage();
            message.Deserialize(reader);

            finished.Notify();

            BranchInfo branchInfo = mBranchHandler.CreateBranch(message.BranchInfo);

            return new BranchInfoResponseMessage { BranchInfo = branchInfo };
        }

        /// <summary>
        /// Calls the CreateBranch overload that also takes a UTC tick value from the request. The
        /// reply has the same shape as plain CreateBranch, so a client reads both replies the same
        /// way.
        /// </summary>
        INetworkMessage CreateBranchWithUtcTicks(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CreateBranchWithUtcTimeTicksMessage message = new CreateBranchWithUtcTimeTicksMessage();
            message.Deserialize(reader);

            finished.Notify();

            BranchInfo branchInfo = mBranchHandler.CreateBranch(message.BranchInfo, message.UtcTimeTicks);

            return new BranchInfoResponseMessage { BranchInfo = branchInfo };
        }

        /// <summary>
        /// Returns the handler's existence check as a BoolResponseMessage.
        /// </summary>
        INetworkMessage CheckBranchExists(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CheckBranchExistsMessage message = new CheckBranchExistsMessage();
            message.Deserialize(reader);

            finished.Notify();

            bool response = mBranchHandler.CheckBranchExists(message.BranchInfo);

            return new BoolResponseMessage { Response = response };
        }

        /// <summary>
        /// Removes a branch, using the repository id and branch id from the request. The handler
        /// returns nothing, so the reply is an empty VoidMessage.
        /// </summary>
        INetworkMessage DeleteBranch(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            DeleteBranchMessage message = new DeleteBranchMessage();
            message.Deserialize(reader);

            finished.Notify();

            mBranchHandler.DeleteBranch(message.RepId, message.BranchId);

            return new VoidMessage();
        }

        /// <summary>
        /// Like DeleteBranch, the new name is passed to the handler as received, and the reply is a
        /// VoidMessage.
        /// </summary>
        INetworkMessage RenameBranch(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            RenameBranchMessage message = new RenameBranchMessage();
            message.Deserialize(reader);

            finished.Notify();

            mBranchHandler.RenameBranch(message.RepId, message.BranchId, message.NewName);

            return new VoidMessage();
        }

        /// <summary>
        /// Both lookup methods call GetBranchInfo with a repository id. Which overload runs is
        /// chosen by the request message type, GUID or numeric branch id, and not by a flag in the
        /// data.
        /// </summary>
        INetworkMessage GetBranchInfoByGuid(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetBranchInfoByGuidMessage message = new GetBranchInfoByGuidMessage();
            message.Deserialize(reader);

            finished.Notify();

            BranchInfo branchInfo = mBranchHandler.GetBranchInfo(message.RepId, message.GUID);

            return new BranchInfoResponseMessage { BranchInfo = branchInfo };
        }

        INetworkMessage GetBranchInfoById(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetBranchInfoByIdMessage message = new GetBranchInfoByIdMessage();
            message.Deserialize(reader);

            finished.Notify();

            BranchInfo branchInfo = mBranchHandler.GetBranchInfo(message.RepId, message.BranchId);

            return new BranchInfoResponseMessage { BranchInfo = branchInfo };
        }

        /// <summary>
        /// Batch lookup by a list of branch ids. The handler returns a List, so it goes back in
        /// BranchInfoListResponseMessage. GetBranchList below returns an array and uses
        /// BranchInfoArrayResponseMessage instead.
        /// </summary>
        INetworkMessage GetBranchInfos(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetBranchInfosMessage message = new GetBranchInfosMessage();
            message.Deserialize(reader);

            finished.Notify();

            List<BranchInfo> response = mBranchHandler.GetBranchInfos(
                message.RepId, message.BranchIds);

            return new BranchInfoListResponseMessage { BranchInfoList = response };
        }

        INetworkMessage GetBranchInfoByName(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetBranchInfoByNameMessage message = new GetBranchInfoByNameMessage();
            message.Deserialize(reader);

            finished.Notify();

            BranchInfo branchInfo = mBranchHandler.GetBranchInfoByName(
                message.RepId, message.BranchName);

            return new BranchInfoResponseMessage { BranchInfo = branchInfo };
        }

        /// <summary>
        /// Takes only a repository id and returns the handler's array of branches for that
        /// repository.
        /// </summary>
        INetworkMessage GetBranchList(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetBranchListMessage message = new GetBranchListMessage();
            message.Deserialize(reader);

            finished.Notify();

            BranchInfo[] branchInfoArray = mBranchHandler.GetBranchList(message.RepId);

            return new BranchInfoArrayResponseMessage { BranchInfoArray = branchInfoArray };
        }

        /// <summary>
        /// The branch history comes back from the handler as MergeLink entries, sent in a
        /// MergeLinkListResponseMessage.
        /// </summary>
        INetworkMessage GetBranchHistory(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetBranchHistoryMessage message = new GetBranchHistoryMessage();
            message.Deserialize(reader);

            finished.Notify();

            MergeLink[] links = mBranchHandler.GetBranchHistory(message.RepId, message.BranchId);

            return new MergeLinkListResponseMessage { MergeLinks = links };
        }

        /// <summary>
        /// Takes only a repository id. The handler decides which branch is the main one.
        /// </summary>
        INetworkMessage GetMainBranch(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetMainBranchMessage message = new GetMainBranchMessage();
            message.Deserialize(reader);

            finished.Notify();

            BranchInfo branchInfo = mBranchHandler.GetMainBranch(message.RepId);

            return new BranchInfoResponseMessage { BranchInfo = branchInfo };
        }

        /// <summary>
        /// Passes repository id, branch id and changeset id to the handler in that order. The reply
        /// is a VoidMessage.
        /// </summary>
        INetworkMessage UpdateBranchHead(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            UpdateBranchHeadMessage message = new UpdateBranchHeadMessage();
            message.Deserialize(reader);

            finished.Notify();

            mBranchHandler.UpdateBranchHead(message.RepId, message.BranchId, message.ChangesetId);

            return new VoidMessage();
        }

        /// <summary>
        /// Same request fields as DeleteBranch, but the handler's answer comes back as a
        /// BoolResponseMessage.
        /// </summary>
        INetworkMessage IsBranchEmpty(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            IsBranchEmptyMessage message = new IsBranchEmptyMessage();
            message.Deserialize(reader);

            finished.Notify();

            bool response = mBranchHandler.IsBranchEmpty(message.RepId, message.BranchId);

            return new BoolResponseMessage { Response = response };
        }

        /// <summary>
        /// Shared by every request this stub serves. It is set only in the constructor.
        /// </summary>
        IBranchHandler mBranchHandler;

        MethodRange mMethodRange;
    }
}
