/*
 * Sends stored events periodically on a background thread and performs a final send on shutdown.
 * Launch starts a loop that calls EventSender.Run and then sleeps on mLock for the interval.
 * SetAsFinished sets the flag and pulses the same lock, which wakes a sleeping loop early so it
 * exits on its next check. EndAndSendEvents stops the loop and then sends once more on the
 * caller's thread; EndAndSendEventsAsync does the same on a new background thread.
 */
using System;
using System.Threading;

using Codice.LogWrapper;

namespace CodiceApp.EventTracking
{
    public class EventSenderScheduler
    {
        public EventSenderScheduler(
            EventSender.IRestApi restApi, EventSender eventsSender, string eventStoragePath, int intervalMs)
        {
            mEventSenderRestApi = restApi;
            mEventSender = eventsSender;
            mEventStoragePath = eventStoragePath;
            mInterval = intervalMs;
        }

        public void Launch()
        {
            Thread tasksThread = new Thread(new ThreadStart(() => TaskLoopThread()));
            // Background threads do not keep the process alive at exit.
            tasksThread.IsBackground = true;
            tasksThread.Start();
        }

        public void EndAndSendEvents()
        {
            SetAsFinished();
            mEventSender.Run(mEventSenderRestApi, mEventStoragePath);
        }

        public void EndAndSendEventsAsync()
        {
            Thread tasksThread = new Thread(new ThreadStart(() => EndAndSendEvents()));
            tasksThread.IsBackground = true;
            tasksThread.Start();
        }

        void TaskLoopThread()
        {
            while (!IsFinished())
            {
                try
                {
                    mLog.Debug("Going to send events");

                    mEventSender.Run(mEventSenderRestApi, mEventStoragePath);

                    // Checked again after a send, so a shutdown requested during the send ends the
                    // loop without waiting another interval.
                    if (IsFinished())
                        return;
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop keeps running, so one failed send does not
                    // stop later ones.
                    mLog.ErrorFormat("Error running the tasks loop : {0}", ex.Message);
                    mLog.DebugFormat("Stacktrace: {0}", ex.StackTrace);
                }

                SleepUntilNextWorkload();
            }
        }

        void SleepUntilNextWorkload()
        {
            lock (mLock)
            {
                Monitor.Wait(mLock, mInterval);
            }
        }

        void SetAsFinished()
        {
            lock (mLock)
            {
                mIsFinished = true;
                Monitor.Pulse(mLock);
            }
        }

        bool IsFinished()
        {
            lock (mLock)
            {
                return mIsFinished;
            }
        }

        int mInterval;
        string mEventStoragePath;

        EventSender mEventSender;
        EventSender.IRestApi mEventSenderRestApi;

        bool mIsFinished = false;

        static ILog mLog = LogManager.GetLogger("EventSenderScheduler");
        object mLock = new object();
    }
}
