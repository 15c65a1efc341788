/*
 * Serves lock requests. Handles claims the methods from Unlock through ListLocks, and
 * ProcessMessage sends each one to Unlock or ListLocks. Each of these reads its request, calls
 * Notify, passes the decoded fields to the ILockHandler and returns either an empty VoidMessage or
 * the list of locks.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    internal class LockHandlerStub : IStub
    {
        internal LockHandlerStub(ILockHandler handler)
        {
            mLockHandler = handler;

            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.Unlock;
            mMethodRange.End = PlasticMethods.ListLocks;
        }

        public bool Handles(PlasticMethods method)
        {
            return mMethodRange.Contains(method);
        }

        public INetworkMessage ProcessMessage(
            PlasticMethods method, PlasticBinaryReader reader, IStubReadFinished finished)
        {
            switch (method)
            {
                case PlasticMethods.Unlock:
                    return Unlock(reader, finished);

                case PlasticMethods.ListLocks:
                    return ListLocks(reader, finished);

                default:
                    return null;
            }
        }

        INetworkMessage Unlock(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            UnlockMessage message = new UnlockMessage();

            message.Deserialize(reader);

            finished.Notify();

            mLockHandler.UnLock(message.Locks);

            // Unlock has no result to send, so the reply is an empty VoidMessage.
            return new VoidMessage();
        }

        INetworkMessage ListLocks(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ListLocksMessage message = new ListLocksMessage();

            message.Deserialize(reader);

            finished.Notify();

            List<LockInfo> locks;

            // RepId.Invalid selects ListAllLocks, which takes no repository id. Any other id
            // narrows the listing to that repository. Options is passed in both cases.
            if (message.RepId.Equals(RepId.Invalid))
                locks = mLockHandler.ListAllLocks(message.Options);
            else
                locks = mLockHandler.ListLocks(message.RepId, message.Options);

            // The request's Version is copied into the response, so it is sent back together with
            // the locks.
            return new LocksListResponseMessage()
            {
                Version = message.Version,
                Locks = locks
            };
        }

        ILockHandler mLockHandler;
        MethodRange mMethodRange;
    }
}
