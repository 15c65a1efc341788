/*
 * Appends serialized events to the current process's events file, either on the thread pool or on
 * the calling thread. Disable only blocks Async and is what TrackEvent checks; Sync writes even
 * after Disable. The file lives under the path set by SetEventStoragePath, or under the
 * application path when none was set.
 */
using System;
using System.IO;
using System.Threading;

using Codice.Client.Common.Threading;
using Codice.LogWrapper;
using Codice.Utils;

namespace CodiceApp.EventTracking
{
    public static class StoreEvent
    {
        const int WRITER_MAX_RETRIES = 10;

        public static bool IsDisabled { get { return mbIsDisabled; } }

        public static void Async(EventModel eventToSave)
        {
            if (mbIsDisabled)
                return;

            PlasticThreadPool.Run(new WaitCallback(SaveEvent), eventToSave);
        }

        public static void Sync(EventModel eventToSave)
        {
            SaveEvent(eventToSave);
        }

        public static void SetEventStoragePath(string eventStoragePath)
        {
            mEventStoragePath = eventStoragePath;
        }

        public static void Disable()
        {
            mbIsDisabled = true;
        }

        static void SaveEvent(object state)
        {
            EventModel eventToSave = (EventModel)state;
            string filePath = EventStorage.GetEventsFilePath(
                mEventStoragePath == null ? ApplicationLocation.GetAppPath() : mEventStoragePath);

            try
            {
                // Opening is retried up to 10 times. If it still fails, the exception is caught
                // below and the event is lost, with only a debug log.
                using (FileStream stream = EventStorage.GetFileStream(filePath,
                    FileAccess.Write, WRITER_MAX_RETRIES))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        // Seeks to the end so each event is appended after earlier ones instead of
                        // overwriting them.
                        writer.Seek(0, SeekOrigin.End);
                        EventModelSerialization.Serialize(eventToSave, writer);
                    }
                }
            }
            catch (Exception ex)
            {
                mLog.DebugFormat("The events for '{0}' cannot be saved. Error:{1}",
                    filePath, ex.Message);
            }
        }

        static string mEventStoragePath;
        static bool mbIsDisabled = false;

        static readonly ILog mLog = LogManager.GetLogger("StoreEvent");
    }
}
