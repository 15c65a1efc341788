/*
 * Uploads stored event files through IRestApi and deletes each file only after PutEvents reports
 * success. The first Run on an instance sends every events file in the storage directory,
 * including other processes' files. Later Runs send only the current process's file.
 */
using System;
using System.IO;

using Codice.LogWrapper;

namespace CodiceApp.EventTracking
{
    public class EventSender
    {
        public interface IRestApi
        {
            bool PutEvents(string eventsFilePath, int readerMaxRetries);
        }

        public void Run(IRestApi restApi, string eventStoragePath)
        {
            if (mIsFirstSend)
            {
                SendAllEvents(restApi, eventStoragePath);
                // The flag is cleared after the full sweep, so the sweep happens once per
                // instance.
                mIsFirstSend = false;
                return;
            }

            SendEvents(restApi, eventStoragePath);
        }


        static void SendAllEvents(IRestApi restApi, string eventStoragePath)
        {
            foreach (string eventsFilePath in EventStorage.GetEventsFilePathList(eventStoragePath))
                DoSendEvents(restApi, eventsFilePath);
        }

        static void SendEvents(IRestApi restApi, string eventStoragePath)
        {
            DoSendEvents(restApi, EventStorage.GetEventsFilePath(eventStoragePath));
        }

        static void DoSendEvents(IRestApi restApi, string eventsFilePath)
        {
            // A missing file means there is nothing to send, so it is skipped.
            if (!File.Exists(eventsFilePath))
                return;

            try
            {
                // On false or an exception the file is kept, so its events are retried on a later
                // Run.
                if (!restApi.PutEvents(eventsFilePath, READER_MAX_RETRIES))
                    return;

                File.Delete(eventsFilePath);
            }
            catch (Exception ex)
            {
                mLog.DebugFormat("The events for '{0}' cannot be read. Error:{1}",
                    eventsFilePath, ex.Message);
            }
        }

        bool mIsFirstSend = true;

        static readonly ILog mLog = LogManager.GetLogger("EventSender");
        const int READER_MAX_RETRIES = 3;
    }
}
