/*
 * Wraps Stopwatch with a running flag, so RestartIfNotRunning resets and restarts timing only
 * after Stop has ended it and leaves a running measurement alone. Instances come only from
 * StartNew, which starts timing at once.
 */
using System.Diagnostics;

namespace PlasticPipe
{
    public class PlasticStopwatch
    {
        bool mIsRunning = true;
        Stopwatch mStopWatch;

        PlasticStopwatch()
        {
        }

        public static PlasticStopwatch StartNew()
        {
            PlasticStopwatch result = new PlasticStopwatch();
            result.mStopWatch = new Stopwatch();
            result.mStopWatch.Start();
            result.mIsRunning = true;
            return result;
        }

        public long Stop()
        {
            mIsRunning = false;
            mStopWatch.Stop();
            // Milliseconds since the last start or restart.
            return mStopWatch.ElapsedMilliseconds;
        }

        public void RestartIfNotRunning()
        {
            if (mIsRunning) { return; }
            Restart();
        }

        internal void Restart()
        {
            mIsRunning = true;
            mStopWatch.Reset();
            mStopWatch.Start();
        }
    }
}
