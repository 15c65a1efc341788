namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Counting semaphore whose Enter can take several units at once, while Release gives back only
    /// one. A caller that enters with count N must call Release N times.
    /// </summary>
    internal class Semaphore
    {
        internal Semaphore(int initial)
        {
            mCount = initial;
        }

        internal void Enter(int count)
        {
            System.Threading.Monitor.Enter(mLock);

            try
            {
                // Waits until the full count is available. Taking a partial count could deadlock
                // two callers that each hold part of what the other needs.
                while (mCount - count < 0)
                    System.Threading.Monitor.Wait(mLock);

                mCount -= count;
            }
            finally
            {
                System.Threading.Monitor.Exit(mLock);
            }
        }

        internal void Release()
        {
            System.Threading.Monitor.Enter(mLock);

            try
            {
                mCount++;
                // PulseAll wakes every waiter. Each one that still lacks enough units waits
                // again, so none that could proceed is left asleep.
                System.Threading.Monitor.PulseAll(mLock);
            }
            finally
            {
                System.Threading.Monitor.Exit(mLock);
            }
        }

        long mCount;
        object mLock = new object();
    }
}
