/*
 * Supplies waiters and timers from the registered builder, or from two nested fallbacks when there
 * is none. BlockingWaiter keeps the caller's thread blocked while a background thread runs the
 * operation, waking every interval to call the tick delegate. After the operation ends, it runs
 * the after delegate unless Cancel was called. PlainTimer calls its tick on thread pool threads
 * through System.Threading.Timer. Modal and non-modal requests get the same fallback.
 */
using System;
using System.Threading;

namespace Codice.Client.Common.Threading
{
    /// <summary>
    /// Hands out the waiters that run an operation off the caller's thread. The GUI registers its
    /// own builder with Initialize; until one is registered, the waiters run the operation on a
    /// worker thread, wait for it, and then run the after-operation delegate on the caller's thread.
    /// </summary>
    public static class ThreadWaiter
    {
        public delegate void TimerTick();

        /// <summary>
        /// No lock guards this, so register the builder before other threads ask for waiters;
        /// passing null brings the fallbacks back.
        /// </summary>
        public static void Initialize(IThreadWaiterBuilder builder)
        {
            mBuilder = builder;
        }

        public static IThreadWaiter GetWaiter()
        {
            if (mBuilder != null)
                return mBuilder.GetWaiter();

            // Each call builds a new waiter, so one execution's exception and cancel flag are not
            // shared with another.
            return new BlockingWaiter(DEFAULT_TIMER_INTERVAL);
        }

        public static IThreadWaiter GetWaiter(int timerIntervalMilliseconds)
        {
            if (mBuilder != null)
                return mBuilder.GetWaiter(timerIntervalMilliseconds);

            return new BlockingWaiter(timerIntervalMilliseconds);
        }

        public static IThreadWaiter GetModalWaiter()
        {
            if (mBuilder != null)
                return mBuilder.GetModalWaiter();

            // The fallback has no modal variant, so a modal request gets the same blocking waiter.
            return new BlockingWaiter(DEFAULT_TIMER_INTERVAL);
        }

        public static IThreadWaiter GetModalWaiter(int timerIntervalMilliseconds)
        {
            if (mBuilder != null)
                return mBuilder.GetModalWaiter(timerIntervalMilliseconds);

            return new BlockingWaiter(timerIntervalMilliseconds);
        }

        public static IPlasticTimer GetTimer(
            int timerIntervalMilliseconds,
            TimerTick timerTickDelegate)
        {
            if (mBuilder != null)
                return mBuilder.GetTimer(timerIntervalMilliseconds, timerTickDelegate);

            return new PlainTimer(timerIntervalMilliseconds, timerTickDelegate);
        }

        class BlockingWaiter : IThreadWaiter
        {
            internal BlockingWaiter(int timerIntervalMilliseconds)
            {
                mTimerIntervalMilliseconds = timerIntervalMilliseconds;
            }

            public Exception Exception { get { return mException; } }

            public void Execute(
                PlasticThread.Operation threadOperationDelegate,
                PlasticThread.Operation afterOperationDelegate)
            {
                Execute(threadOperationDelegate, afterOperationDelegate, null);
            }

            /// <summary>
            /// The operation's exception is kept in Exception, not thrown: the after-operation
            /// delegate reads it. A cancelled waiter does not run the after-operation delegate.
            /// </summary>
            public void Execute(
                PlasticThread.Operation threadOperationDelegate,
                PlasticThread.Operation afterOperationDelegate,
                PlasticThread.Operation timerTickDelegate)
            {
                // Cleared so that a reused waiter does not report the previous run's exception.
                // mbCancelled is not reset, so after Cancel every later Execute skips the after
                // delegate.
                mException = null;

                Thread thread = new Thread(() =>
                {
                    try
                    {
                        threadOperationDelegate();
                    }
                    catch (Exception ex)
                    {
                        // Kept instead of rethrown, because an exception escaping a thread's start
                        // delegate would end the process.
                        mException = ex;
                    }
                });
                // Runs as a background thread, so an operation still running does not keep the
                // process alive on exit.
                thread.IsBackground = true;
                thread.Start();

                // Join returns false after each interval while the thread runs. With 100 ms and a
                // 350 ms operation, the tick runs three times, and then Join succeeds.
                while (!thread.Join(mTimerIntervalMilliseconds))
                {
                    if (timerTickDelegate != null)
                        timerTickDelegate();
                }

                // Checked only after the operation ends, so Cancel does not stop the running work;
                // it only drops the after delegate.
                if (mbCancelled)
                    return;

                afterOperationDelegate();
            }

            public void Cancel()
            {
                // Can be called from any thread, including from the tick delegate, and volatile
                // makes the flag visible to the waiting thread.
                mbCancelled = true;
            }

            /// <summary>
            /// Volatile because the worker thread writes it and the caller's thread reads it.
            /// </summary>
            volatile Exception mException;
            volatile bool mbCancelled;
            readonly int mTimerIntervalMilliseconds;
        }

        class PlainTimer : IPlasticTimer
        {
            internal PlainTimer(int timerIntervalMilliseconds, TimerTick timerTickDelegate)
            {
                mTimerIntervalMilliseconds = timerIntervalMilliseconds;
                mTimerTickDelegate = timerTickDelegate;
            }

            public void Start()
            {
                // The first tick comes after one interval and then one every interval. Ticks run
                // on thread pool threads and can overlap when a tick takes longer than the
                // interval.
                mTimer = new Timer(
                    state => mTimerTickDelegate(), null,
                    mTimerIntervalMilliseconds, mTimerIntervalMilliseconds);
            }

            public void Stop()
            {
                if (mTimer == null)
                    return;

                // Dispose stops further ticks, though a tick already running can finish after Stop
                // returns.
                mTimer.Dispose();
                mTimer = null;
            }

            Timer mTimer;
            readonly int mTimerIntervalMilliseconds;
            readonly TimerTick mTimerTickDelegate;
        }

        static IThreadWaiterBuilder mBuilder;

        /// <summary>
        /// Milliseconds between ticks when the caller gives no interval.
        /// </summary>
        const int DEFAULT_TIMER_INTERVAL = 100;
    }
}
