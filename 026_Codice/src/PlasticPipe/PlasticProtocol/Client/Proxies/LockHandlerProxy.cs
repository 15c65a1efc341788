/*
 * Forwards lock queries and unlock requests to a server through the injected invoker, one request
 * and response message per call. The two listing methods build the same ListLocks request and
 * differ only in how they handle a MethodVersionNotSupportedException. Listing all locks retries
 * once with the request version set to zero, while listing by repository turns the failure into a
 * CmException. Unlocking sends the lock items and reads nothing back.
 */
using Codice.CM.Common;
using PlasticPipe.PlasticProtocol.Messages;
using static PlasticPipe.PlasticProtocol.Messages.MethodVersion;
namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    public class LockHandlerProxy : Codice.CM.Interfaces.ILockHandler, IPlasticProtocolProxy
    {
        public LockHandlerProxy(
            PlasticServer server,
            IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        System.Collections.Generic.List<Codice.CM.Common.LockInfo> Codice.CM.Interfaces.ILockHandler.ListAllLocks(
            Codice.CM.Common.ListLockOptions options)
        {
            PlasticPipe.PlasticProtocol.Messages.ListLocksMessage request =
                new PlasticPipe.PlasticProtocol.Messages.ListLocksMessage();

            // No repository is given, so RepId.Invalid fills the field; otherwise the request
            // matches the one ListLocks builds.
            request.RepId = Codice.CM.Common.RepId.Invalid;
            request.Options = options;

            PlasticPipe.PlasticProtocol.Messages.LocksListResponseMessage response =
                new PlasticPipe.PlasticProtocol.Messages.LocksListResponseMessage();

            try
            {
                mInvokeMethod.Invoke(
                    mServer,
                    PlasticPipe.PlasticProtocol.Messages.PlasticMethods.ListLocks,
                    request,
                    response);

                return response.Locks;
            }
            catch (MethodVersionNotSupportedException)
            {
                // Dropping the version to zero lets the same request go out again. A fresh
                // response object replaces the first one so nothing from the failed attempt is
                // read. Only one retry is made, so a second failure of any kind propagates to the
                // caller.
                request.Version = 0;

                response = new LocksListResponseMessage();

                mInvokeMethod.Invoke(
                    mServer,
                    PlasticPipe.PlasticProtocol.Messages.PlasticMethods.ListLocks,
                    request,
                    response);

                return response.Locks;
            }
        }

        System.Collections.Generic.List<Codice.CM.Common.LockInfo> Codice.CM.Interfaces.ILockHandler.ListLocks(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.ListLockOptions options)
        {
            PlasticPipe.PlasticProtocol.Messages.ListLocksMessage request =
                new PlasticPipe.PlasticProtocol.Messages.ListLocksMessage();

            request.RepId = repId;
            request.Options = options;

            PlasticPipe.PlasticProtocol.Messages.LocksListResponseMessage response =
                new PlasticPipe.PlasticProtocol.Messages.LocksListResponseMessage();

            try
            {
                mInvokeMethod.Invoke(
                    mServer,
                    PlasticPipe.PlasticProtocol.Messages.PlasticMethods.ListLocks,
                    request,
                    response);

                return response.Locks;
            }
            catch (MethodVersionNotSupportedException)
            {
                // There is no version fallback here: the caller gets a CmException with this key
                // and the server's OriginalUrl instead of the raw version error.
                throw new Codice.CM.Common.CmException(
                    "LIST_LOCKS_BY_REP_NOT_SUPPORTED",
                    mServer.OriginalUrl);
            }
        }

        void Codice.CM.Interfaces.ILockHandler.UnLock(
            Codice.CM.Common.LockItem[] locks)
        {
            PlasticPipe.PlasticProtocol.Messages.UnlockMessage request =
                new PlasticPipe.PlasticProtocol.Messages.UnlockMessage();

            // The array is passed on as given, and an empty or null array is sent without any
            // check here.
            request.Locks = locks;

            PlasticPipe.PlasticProtocol.Messages.VoidMessage response =
                new PlasticPipe.PlasticProtocol.Messages.VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.Unlock,
                request,
                response);
        }

        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        PlasticServer mServer;
        IInvokeMethod mInvokeMethod;
    }
}
