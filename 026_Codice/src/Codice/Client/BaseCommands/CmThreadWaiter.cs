using System;
using System.Threading;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Runs a piece of work on its own thread while the calling thread waits, calling the tick
    /// delegate every TICK_MS; when the work ends, the finish delegate runs on the calling thread.
    /// An exception of the work is kept in Exception for the finish delegate to read.
    /// </summary>
    public class CmThreadWaiter
    {
        public Exception Exception { get; private set; }

        public void Execute(Action work, Action finish, Action tick)
        {
            Thread thread = new Thread(delegate()
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    Exception = ex;
                }
            });

            thread.IsBackground = true;
            thread.Start();

            while (!thread.Join(TICK_MS))
            {
                if (tick != null)
                    tick();
            }

            if (finish != null)
                finish();
        }

        const int TICK_MS = 500;
    }
}
