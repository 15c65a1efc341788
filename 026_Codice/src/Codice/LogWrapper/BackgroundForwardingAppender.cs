/*
 * A log4net forwarding appender that hands events to its attached appenders on one background
 * worker thread instead of the logging thread. Append snapshots the caller's thread context
 * properties with each event and queues them under a lock, pulsing the worker. The worker dequeues
 * one event at a time, installs those properties on its own thread and forwards the event through
 * base.Append. ActivateOptions starts the worker, and OnClose stops it only after the queue has
 * drained; events appended once closing has begun are dropped.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using log4net.Appender;
using log4net.Core;

namespace Codice.LogWrapper
{
    [Obfuscation(Exclude = true)]
    class BackgroundForwardingAppender : ForwardingAppender
    {
        public BackgroundForwardingAppender()
        {
            mWorker = new Thread(ProccessEvents);
            mWorker.IsBackground = true;
        }

        public override void ActivateOptions()
        {
            mWorker.Name = "BackgroundForwardingAppender '" + Name + "' - worker";
            // The worker is started here rather than in the constructor so that its thread name
            // can include the configured appender Name.
            mWorker.Start();

            base.ActivateOptions();
        }

        protected override void OnClose()
        {
            lock (mEventsLock)
            {
                mbIsClosing = true;
                Monitor.PulseAll(mEventsLock);
            }

            // Join returns once the worker has emptied the queue, so every event queued before
            // closing is forwarded before the attached appenders are closed.
            mWorker.Join();

            base.OnClose();
        }

        protected override void Append(LoggingEvent loggingEvent) 
        {
            if (loggingEvent == null)
                return;

            LoggingEventInfo loggingEventInfo =
                LoggingEventInfo.Build(loggingEvent, ContextProperties.Get());

            lock (mEventsLock)
            {
                if (mbIsClosing)
                    return;

                mQueue.Enqueue(loggingEventInfo);
                Monitor.Pulse(mEventsLock);
            }
        }

        protected override void Append(LoggingEvent[] loggingEvents)
        {
            if (loggingEvents == null || loggingEvents.Length == 0)
                return;

            LoggingEventInfo[] loggingEventInfos = new LoggingEventInfo[loggingEvents.Length];
            // One snapshot of context properties is shared by the whole batch.
            ContextPropertyInfo[] contextProperties = ContextProperties.Get();

            for (int i = 0; i < loggingEvents.Length; i++)
                loggingEventInfos[i] = LoggingEventInfo.Build(loggingEvents[i], contextProperties);

            lock (mEventsLock)
            {
                if (mbIsClosing)
                    return;

                for (int i = 0; i < loggingEventInfos.Length; i++)
                    mQueue.Enqueue(loggingEventInfos[i]);

                Monitor.Pulse(mEventsLock);
            }
        }

        void ProccessEvents()
        {
            while (true)
            {
                LoggingEventInfo loggingEventInfo;

                lock (mEventsLock)
                {
                    // Rechecks after each wake-up; the worker exits only when the queue is empty
                    // and closing was requested.
                    while (mQueue.Count == 0)
                    {
                        if (!mbIsClosing)
                            Monitor.Wait(mEventsLock);
                        else
                            return;
                    }

                    loggingEventInfo = mQueue.Dequeue();
                }

                // Set clears the worker's properties first, so properties from the previous event
                // never carry over.
                ContextProperties.Set(loggingEventInfo.ContextProperties);

                base.Append(loggingEventInfo.LoggingEvent);   
            }
        }

        readonly Thread mWorker;
        object mEventsLock = new object();

        bool mbIsClosing = false;

        readonly Queue<LoggingEventInfo> mQueue = new Queue<LoggingEventInfo>();
    }
}
