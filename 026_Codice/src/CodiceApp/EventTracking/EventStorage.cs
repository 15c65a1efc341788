/*
 * Names the per-process events file, events.<pid>.dat, under the events directory of a storage
 * path. It also lists all such files for every process and opens a file with retries.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.LogWrapper;

namespace CodiceApp.EventTracking
{
    public static class EventStorage
    {
        public const string EVENTS_DIRECTORY = "events";
        const string EVENTS_FILE_NAME = "events.";
        const string EVENTS_FILE_EXT = ".dat";
        const int RETRY_WAIT = 20;

        public static string GetEventsFilePath(string eventStoragePath)
        {
            return ApplicationConfig.GetConfigFileName(
                eventStoragePath, EVENTS_DIRECTORY, GetEventsFileName());
        }

        public static List<string> GetEventsFilePathList(string eventStoragePath)
        {
            return ApplicationConfig.GetConfigFileNameList(
                eventStoragePath, EVENTS_DIRECTORY, GetEventsFilePattern());
        }

        public static FileStream GetFileStream(
            string filePath, FileAccess access, int maxRetries)
        {
            // With maxRetries 3, attempts 1 and 2 log and sleep 20 ms on failure, and a failure on
            // attempt 3 is rethrown. A maxRetries of zero or less skips the loop and returns null.
            for (int numRetry = 1; numRetry <= maxRetries; numRetry++)
            {
                try
                {
                    // OpenOrCreate creates an empty file if none exists. FileShare.Delete lets
                    // another handle delete the file while this stream is open.
                    return new FileStream(filePath, FileMode.OpenOrCreate, access, FileShare.Delete);
                }
                catch (Exception ex) {
                    if (numRetry == maxRetries)
                        throw;

                    mLog.DebugFormat("The events storage for '{0}' cannot be acceded (retry:{1}). Error:{2}",
                        filePath, numRetry, ex.Message);

                    System.Threading.Thread.Sleep(RETRY_WAIT);
                }
            }
            return null;
        }

        static string GetEventsFileName()
        {
            return EVENTS_FILE_NAME + ApplicationPid.GetPid() + EVENTS_FILE_EXT;
        }

        static string GetEventsFilePattern()
        {
            // Matches every process's file, for example events.1234.dat.
            return EVENTS_FILE_NAME + "*" + EVENTS_FILE_EXT;
        }

        static readonly ILog mLog = LogManager.GetLogger("EventStorage");
    }
}
