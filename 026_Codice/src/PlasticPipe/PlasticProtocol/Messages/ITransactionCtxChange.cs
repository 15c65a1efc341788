/*
 * A context change that carries the id of the current transaction.
 */
using System;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public interface ITransactionCtxChange : ICtxChangeMsg
    {
        Guid GetTransactionId();
        void SetTransactionId(Guid trId);
    }
}
