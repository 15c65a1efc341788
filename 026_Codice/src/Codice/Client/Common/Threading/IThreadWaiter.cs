/*
 * Takes a thread operation and an after-operation delegate, plus an optional tick delegate. It
 * also exposes an Exception property and a Cancel call.
 */
using System;

namespace Codice.Client.Common.Threading
{
    public interface IThreadWaiter
    {
        Exception Exception { get; }

        void Execute(
            PlasticThread.Operation threadOperationDelegate,
            PlasticThread.Operation afterOperationDelegate);

        void Execute(
            PlasticThread.Operation threadOperationDelegate,
            PlasticThread.Operation afterOperationDelegate,
            PlasticThread.Operation timerTickDelegate);

        void Cancel();
    }
}
