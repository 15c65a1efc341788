/*
 * Serves repository requests on the server side by turning each incoming binary request into a
 * call on an IRepositoryHandler and wrapping the result in a response message. ProcessMessage
 * picks a private method by the PlasticMethods value. That method deserializes its request message
 * from the reader, calls finished.Notify, then calls the handler and builds the reply. Handles
 * lets a caller ask whether a method falls inside the range fixed in the constructor. The handler
 * and the range are set once at construction and shared by every request.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    public class RepositoryHandlerStub : IStub
    {
        /// <summary>
        /// Handles tests against the bounds set here, so a repository method outside
        /// CheckRepositoryExists..CheckConnectionToRepository gets false from Handles even if
        /// ProcessMessage has a case for it.
        /// </summary>
        public RepositoryHandlerStub(IRepositoryHandler handler)
        {
            mRepHandler = handler;

            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.CheckRepositoryExists;
            mMethodRange.End = PlasticMethods.CheckConnectionToRepository;
        }

        public bool Handles(PlasticMethods method)
        {
            // The answer comes only from MethodRange.Contains with the constructor's bounds; the
            // switch in ProcessMessage is not consulted.
            return mMethodRange.Contains(method);
        }

        public INetworkMessage ProcessMessage(PlasticMethods method, PlasticBinaryReader reader, IStubReadFinished finished)
        {
            // Each case hands the same reader and finished object to a method that reads its own
            // request type, so the reader must be positioned at the start of that method's
            // payload.
            switch(method)
            {
                case PlasticMethods.CreateRepository:
                    return CreateRepository(reader, finished);
                case PlasticMethods.CreateRepositoryWithGuid:
                    return CreateRepositoryWithGuid(reader, finished);
                case PlasticMethods.AddRepository:
                    return AddRepository(reader, finished);
                case PlasticMethods.DeleteRepository:
                    return DeleteRepository(reader, finished);
                case PlasticMethods.RenameRepository:
                    return RenameRepository(reader, finished);
                case PlasticMethods.CheckRepositoryExists:
                    return CheckRepositoryExists(reader, finished);
                case PlasticMethods.GetRepositoryList:
                    return GetRepositoryList(reader, finished);
                case PlasticMethods.GetRepositoryInfoByRepId:
                    return GetRepositoryInfoByRepId(reader, finished);
                case PlasticMethods.GetRepositoryInfoByName:
                    return GetRepositoryInfoByName(reader, finished);
                case PlasticMethods.RepCommitTransaction:
                    return RepCommitTransaction(reader, finished);
                case PlasticMethods.RepRollbackTransaction:
                    return RepRollbackTransaction(reader, finished);
                case PlasticMethods.GetRepositoryServerInfo:
                    return GetRepositoryServerInfo(reader, finished);
                case PlasticMethods.CheckRepositoryServerDB:
                    return CheckRepositoryServerDB(reader, finished);
                case PlasticMethods.CheckRepositoryDB:
                    return CheckRepositoryDB(reader, finished);
                case PlasticMethods.CheckConnection:
                    return CheckConnection(reader, finished);
                case PlasticMethods.GetWorkingMode:
                    return GetWorkingMode(reader, finished);
                case PlasticMethods.CheckConnectionToRepository:
                    return CheckConnectionToRepository(reader, finished);
            }

            // Any method without a case falls through to here and yields null rather than a
            // response message, so callers must be ready for a null reply.
            return null;
        }

        /// <summary>
        /// Every request method below follows the same order: build the message, deserialize it,
        /// call finished.Notify, then call the handler. Notify comes only after the last read, so
        /// the reader is not touched once it has fired and the handler call runs after it.
        /// </summary>
        INetworkMessage CheckRepositoryExists(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CheckRepositoryExistsMessage msg = new CheckRepositoryExistsMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The name read from the request goes to the handler unchanged, and its true or false
            // result is wrapped in a BoolResponseMessage.
            bool bExists = mRepHandler.CheckRepositoryExists(msg.RepName);

            return new BoolResponseMessage() {
                Response = bExists
            };
        }

        INetworkMessage CreateRepository(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CreateRepositoryMessage msg = new CreateRepositoryMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The RepositoryInfo the handler creates for this name is what the client gets back.
            RepositoryInfo repInfo = mRepHandler.CreateRepository(
                msg.RepName);

            return new RepositoryInfoResponseMessage() {
                RepInfo = repInfo
            };
        }

        INetworkMessage CreateRepositoryWithGuid(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CreateRepositoryWithGuidMessage msg = new CreateRepositoryWithGuidMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Works like CreateRepository, but the client also sends the GUID, which is passed
            // along with the name.
            RepositoryInfo repInfo = mRepHandler.CreateRepositoryWithGuid(
                msg.RepName, msg.RepGuid);

            return new RepositoryInfoResponseMessage() {
                RepInfo = repInfo
            };
        }

        INetworkMessage AddRepository(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            AddRepositoryMessage msg = new AddRepositoryMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The request names both a database and a repository name. The reply is an empty
            // VoidMessage, so the client learns only that the call completed.
            mRepHandler.AddRepository(
                msg.RepositoryDb,
                msg.RepName);

            return new VoidMessage();
        }

        INetworkMessage DeleteRepository(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            DeleteRepositoryMessage msg = new DeleteRepositoryMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Deletion is by numeric repository id, not by name.
            mRepHandler.DeleteRepository(
                msg.RepId);

            return new VoidMessage();
        }

        INetworkMessage RenameRepository(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            RenameRepositoryMessage msg = new RenameRepositoryMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Renaming also targets the repository by id, with the new name taken from the
            // request.
            mRepHandler.RenameRepository(
                msg.RepId,
                msg.NewName);

            return new VoidMessage();
        }

        INetworkMessage GetRepositoryList(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage voidMsg = new VoidMessage();
            // The request carries no arguments, but a VoidMessage is still deserialized before
            // Notify, which keeps the same read-then-notify order as the methods that have
            // arguments.
            voidMsg.Deserialize(reader);

            finished.Notify();

            RepositoryInfo[] repInfoArray = mRepHandler.GetRepositoryList();

            return new RepositoryListInfoResponseMessage() {
                RepInfoArray = repInfoArray
            };
        }

        INetworkMessage GetRepositoryInfoByRepId(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetRepositoryInfoByRepIdMessage msg = new GetRepositoryInfoByRepIdMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Uses the id overload of GetRepositoryInfo; GetRepositoryInfoByName below calls the
            // name overload, and both reply with the same response type.
            RepositoryInfo repInfo = mRepHandler.GetRepositoryInfo(msg.RepId);

            return new RepositoryInfoResponseMessage() {
                RepInfo = repInfo
            };
        }

        INetworkMessage GetRepositoryInfoByName(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetRepositoryInfoByNameMessage msg = new GetRepositoryInfoByNameMessage();
            msg.Deserialize(reader);

            finished.Notify();

            RepositoryInfo repInfo = mRepHandler.GetRepositoryInfo(msg.RepName);

            return new RepositoryInfoResponseMessage() {
                RepInfo = repInfo
            };
        }

        INetworkMessage RepCommitTransaction(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            RepCommitTransactionMessage msg = new RepCommitTransactionMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The transaction id read from the request is the only input; rollback below mirrors
            // this with RepRollbackTransaction.
            mRepHandler.RepCommitTransaction(msg.TrId);

            return new VoidMessage();
        }

        INetworkMessage RepRollbackTransaction(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            RepRollbackTransactionMessage msg = new RepRollbackTransactionMessage();
            msg.Deserialize(reader);

            finished.Notify();

            mRepHandler.RepRollbackTransaction(msg.TrId);

            return new VoidMessage();
        }

        INetworkMessage GetRepositoryServerInfo(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage voidMsg = new VoidMessage();
            voidMsg.Deserialize(reader);

            finished.Notify();

            RepositoryServerInfo repSrvInfo = mRepHandler.GetRepositoryServerInfo();

            return new RepositoryServerInfoResponseMessage() {
                RepServerInfo = repSrvInfo
            };
        }

        INetworkMessage CheckRepositoryServerDB(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage voidMsg = new VoidMessage();
            voidMsg.Deserialize(reader);

            finished.Notify();

            // The handler's error list is a non-generic IList. The same list object is placed into
            // the reply without filtering.
            System.Collections.IList errorList = mRepHandler.CheckRepositoryServerDB();

            return new DbErrorListResponseMessage() {
                ErrorList = errorList
            };
        }

        INetworkMessage CheckRepositoryDB(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CheckRepositoryDbMessage msg = new CheckRepositoryDbMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Same reply shape as CheckRepositoryServerDB, but the check is limited to the
            // repository id sent by the client.
            System.Collections.IList errorList = mRepHandler.CheckRepositoryDB(msg.RepId);

            return new DbErrorListResponseMessage() {
                ErrorList = errorList
            };
        }

        INetworkMessage GetWorkingMode(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage voidMsg = new VoidMessage();
            voidMsg.Deserialize(reader);

            finished.Notify();

            SEIDWorkingMode workingMode = mRepHandler.GetWorkingMode();

            return new SEIDWorkingModeResponseMessage() {
                SEIDWorkingMode = workingMode
            };
        }

        INetworkMessage CheckConnection(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage voidMsg = new VoidMessage();
            voidMsg.Deserialize(reader);

            finished.Notify();

            // Uses the no-argument CheckConnection; CheckConnectionToRepository below calls the
            // overload that takes a repository name.
            bool connectionOk = mRepHandler.CheckConnection();

            return new BoolResponseMessage() {
                Response = connectionOk
            };
        }

        INetworkMessage CheckConnectionToRepository(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CheckConnectionToRepositoryMessage msg = new CheckConnectionToRepositoryMessage();
            msg.Deserialize(reader);

            finished.Notify();

            bool connectionOk = mRepHandler.CheckConnection(
                msg.RepName);

            return new BoolResponseMessage()
            {
                Response = connectionOk
            };
        }

        /// <summary>
        /// Both fields are assigned only in the constructor and never reassigned, so all requests
        /// share one handler instance and one range.
        /// </summary>
        IRepositoryHandler mRepHandler;
        MethodRange mMethodRange;
    }
}
