/*
 * Implements the repository handler interface on the client side by turning each call into three
 * parts: a request message, a method identifier from PlasticMethods and an empty response message.
 * These go, together with the target server, to the shared invoker. The caller's arguments are
 * copied into the request's fields. After Invoke returns, the method reads its result from the
 * response object, so each result depends on Invoke having filled that object. Calls that return
 * nothing still pass a VoidMessage as the response, and the lookup by GUID throws instead of
 * reaching the server.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    /// <summary>
    /// Every member is an explicit interface implementation, so these calls are reachable only
    /// through an IRepositoryHandler or IPlasticProtocolProxy reference, not through a variable
    /// typed as RepositoryHandlerProxy.
    /// </summary>
    public class RepositoryHandlerProxy : IRepositoryHandler, IPlasticProtocolProxy
    {
        /// <summary>
        /// Both arguments are stored as given without checks; a null invoker shows up as a
        /// NullReferenceException on the first remote call, not here.
        /// </summary>
        public RepositoryHandlerProxy(PlasticServer server, IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        bool IRepositoryHandler.CheckRepositoryExists(string repositoryName)
        {
            CheckRepositoryExistsMessage message = new CheckRepositoryExistsMessage();
            message.RepName = repositoryName;

            BoolResponseMessage responseMessage = new BoolResponseMessage();

            // Invoke's return value is not used; the call has to finish before the return below
            // reads responseMessage, and any exception it raises propagates since nothing here
            // catches it.
            mInvokeMethod.Invoke(mServer,
                PlasticMethods.CheckRepositoryExists, message, responseMessage);

            return responseMessage.Response;
        }

        RepositoryInfo IRepositoryHandler.CreateRepository(string repositoryName)
        {
            CreateRepositoryMessage message = new CreateRepositoryMessage();
            message.RepName = repositoryName;

            RepositoryInfoResponseMessage responseMessage = new RepositoryInfoResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.CreateRepository, message, responseMessage);

            return responseMessage.RepInfo;
        }

        /// <summary>
        /// Unlike CreateRepository, the caller supplies the GUID and it travels in the request next
        /// to the name; the RepositoryInfo returned comes from the response message, not built
        /// locally from these arguments.
        /// </summary>
        RepositoryInfo IRepositoryHandler.CreateRepositoryWithGuid(string repositoryName, Guid repGuid)
        {
            CreateRepositoryWithGuidMessage message = new CreateRepositoryWithGuidMessage();
            message.RepName = repositoryName;
            message.RepGuid = repGuid;

            RepositoryInfoResponseMessage responseMessage = new RepositoryInfoResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.CreateRepositoryWithGuid, message, responseMessage);

            return responseMessage.RepInfo;
        }

        /// <summary>
        /// Both the database name and the repository name go in the request; the VoidMessage reply
        /// carries no data, so failure can only surface as an exception from Invoke.
        /// </summary>
        void IRepositoryHandler.AddRepository(string repositoryDb, string repositoryName)
        {
            AddRepositoryMessage message = new AddRepositoryMessage();
            message.RepositoryDb = repositoryDb;
            message.RepName = repositoryName;

            VoidMessage responseMessage = new VoidMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.AddRepository, message, responseMessage);
        }

        void IRepositoryHandler.DeleteRepository(RepId repId)
        {
            DeleteRepositoryMessage message = new DeleteRepositoryMessage();
            message.RepId = repId;

            VoidMessage responseMessage = new VoidMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.DeleteRepository, message, responseMessage);
        }

        void IRepositoryHandler.RenameRepository(RepId repId, string newName)
        {
            RenameRepositoryMessage message = new RenameRepositoryMessage();
            message.RepId = repId;
            message.NewName = newName;

            VoidMessage responseMessage = new VoidMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.RenameRepository, message, responseMessage);
        }

        /// <summary>
        /// With no arguments, an empty VoidMessage serves as the request; the array is returned
        /// exactly as the response holds it, with no copy or null check here.
        /// </summary>
        RepositoryInfo[] IRepositoryHandler.GetRepositoryList()
        {
            VoidMessage message = new VoidMessage();

            RepositoryListInfoResponseMessage responseMessage = new RepositoryListInfoResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.GetRepositoryList, message, responseMessage);

            return responseMessage.RepInfoArray;
        }

        /// <summary>
        /// The RepId and name overloads of GetRepositoryInfo use different request types and method
        /// identifiers but share RepositoryInfoResponseMessage as the reply.
        /// </summary>
        RepositoryInfo IRepositoryHandler.GetRepositoryInfo(RepId repId)
        {
            GetRepositoryInfoByRepIdMessage message = new GetRepositoryInfoByRepIdMessage();
            message.RepId = repId;

            RepositoryInfoResponseMessage responseMessage = new RepositoryInfoResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.GetRepositoryInfoByRepId, message, responseMessage);

            return responseMessage.RepInfo;
        }

        RepositoryInfo IRepositoryHandler.GetRepositoryInfo(string name)
        {
            GetRepositoryInfoByNameMessage message = new GetRepositoryInfoByNameMessage();
            message.RepName = name;

            RepositoryInfoResponseMessage responseMessage = new RepositoryInfoResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.GetRepositoryInfoByName, message, responseMessage);

            return responseMessage.RepInfo;
        }

        /// <summary>
        /// Commit and rollback send only the transaction Guid; the proxy does not record which
        /// transactions are open, so matching them to the call that began the transaction is left
        /// to the caller.
        /// </summary>
        void IRepositoryHandler.RepCommitTransaction(Guid trId)
        {
            RepCommitTransactionMessage message = new RepCommitTransactionMessage();
            message.TrId = trId;

            VoidMessage responseMessage = new VoidMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.RepCommitTransaction, message, responseMessage);
        }

        void IRepositoryHandler.RepRollbackTransaction(Guid trId)
        {
            RepRollbackTransactionMessage message = new RepRollbackTransactionMessage();
            message.TrId = trId;

            VoidMessage responseMessage = new VoidMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.RepRollbackTransaction, message, responseMessage);
        }

        RepositoryServerInfo IRepositoryHandler.GetRepositoryServerInfo()
        {
            VoidMessage message = new VoidMessage();

            RepositoryServerInfoResponseMessage responseMessage = new RepositoryServerInfoResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.GetRepositoryServerInfo, message, responseMessage);

            return responseMessage.RepServerInfo;
        }

        /// <summary>
        /// The non-generic IList from DbErrorListResponseMessage is returned directly; this
        /// signature does not fix its element type.
        /// </summary>
        System.Collections.IList IRepositoryHandler.CheckRepositoryServerDB()
        {
            VoidMessage message = new VoidMessage();

            DbErrorListResponseMessage responseMessage = new DbErrorListResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.CheckRepositoryServerDB,
                message, responseMessage);

            return responseMessage.ErrorList;
        }

        /// <summary>
        /// Same reply type as CheckRepositoryServerDB, but the request names one repository by
        /// RepId and uses its own method identifier.
        /// </summary>
        System.Collections.IList IRepositoryHandler.CheckRepositoryDB(RepId repId)
        {
            CheckRepositoryDbMessage message = new CheckRepositoryDbMessage();
            message.RepId = repId;

            DbErrorListResponseMessage responseMessage = new DbErrorListResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.CheckRepositoryDB,
                message, responseMessage);

            return responseMessage.ErrorList;
        }

        /// <summary>
        /// This overload sends an empty request; the overload taking a repository name sends it in
        /// CheckConnectionToRepositoryMessage under a separate method identifier.
        /// </summary>
        bool IRepositoryHandler.CheckConnection()
        {
            VoidMessage message = new VoidMessage();

            BoolResponseMessage responseMessage = new BoolResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.CheckConnection,
                message, responseMessage);

            return responseMessage.Response;
        }

        SEIDWorkingMode IRepositoryHandler.GetWorkingMode()
        {
            VoidMessage message = new VoidMessage();

            SEIDWorkingModeResponseMessage responseMessage = new SEIDWorkingModeResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.GetWorkingMode, message, responseMessage);

            return responseMessage.SEIDWorkingMode;
        }

        bool IRepositoryHandler.CheckConnection(string repName)
        {
            CheckConnectionToRepositoryMessage message = new CheckConnectionToRepositoryMessage();
            message.RepName = repName;

            BoolResponseMessage responseMessage = new BoolResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.CheckConnectionToRepository, message, responseMessage);

            return responseMessage.Response;
        }

        /// <summary>
        /// Hands out the same invoker this proxy uses, so callers share its transport.
        /// </summary>
        // The protocol of this client has no lookup by GUID, and nothing in the client calls it.
        RepositoryInfo IRepositoryHandler.GetRepositoryInfo(Guid guid)
        {
            // Throws before touching mServer or mInvokeMethod, so this overload fails with
            // NotSupportedException while the RepId and name overloads go to the server.
            throw new NotSupportedException("GetRepositoryInfo by GUID");
        }

        /// <summary>
        /// Returns the invoker given to the constructor, so code holding this proxy as
        /// IPlasticProtocolProxy can make further calls over the same invoker.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        /// <summary>
        /// Set only in the constructor; every remote call in this class pairs this server with
        /// mInvokeMethod.
        /// </summary>
        PlasticServer mServer;
        IInvokeMethod mInvokeMethod;
    }
}
