/*
 * Shows a console spinner while other work runs: Start queues SpinWorker.Spin on the thread pool,
 * and Stop only sets the worker's stop flag without waiting for the spinner to finish.
 */
using System.Threading;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class SpinAnimation
    {
        public SpinAnimation(
            ICmdNotifier notifier,
            string message
            )
        {
            workerObject = new SpinWorker(notifier, message);
        }

        public void Start()
        {
            ThreadPool.QueueUserWorkItem(workerObject.Spin);
        }

        public void Stop()
        {
            workerObject.RequestStop();
        }

        SpinWorker workerObject;

    }
}
