using System;
using System.Globalization;
using System.IO;

namespace Codice.Client.Common.Logging
{
    /// <summary>
    /// This class is in charge of reading a log file and resolves the date of item logs.
    /// A log entry can take more than one line, in that case it will be returned as a 
    /// single item when reading each line and calling ReadLine.
    /// </summary>
    public class LogFileReader
    {
        public LogFileReader(string logFilePath, Predicate<DateTime> dateFilter)
        {
            // The file is shared for ReadWrite so that a log still being written by its own
            // process can be read.
            FileStream fs = new FileStream(logFilePath, FileMode.Open,
                FileAccess.Read, FileShare.ReadWrite);
            mStreamReader = new StreamReader(fs);
            mDateFilter = dateFilter;
            mbProcessingValidLogItem = false;
        }

        public void Close()
        {
            mStreamReader.Close();
        }

        /// <summary>
        /// LogFileReader will read the passed log file every time a log file entry is
        /// found, the file will be checked agains the date filter provided in the 
        /// constructor. If the item doesn't pass the filter it will not be returned. The filter
        /// checks the timestamp, the log entry is relevant if the timestamp is equal or greater
        /// than the one defined in the filtering process.
        /// </summary>
        public string ReadLine()
        {
            string logItem;

            while ((logItem = mStreamReader.ReadLine()) != null)
            {
                // A line counts as a new entry only if its first 16 characters parse as
                // "yyyy-MM-dd HH:mm". Every other line continues the previous entry.
                DateTime logTime = DateTime.MaxValue;

                if (logItem.Length >= DATE_LENGTH &&
                    DateTime.TryParseExact(logItem.Substring(0, DATE_LENGTH),
                        DATE_FORMAT, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out logTime))
                {
                    if (mDateFilter(logTime))
                    {
                        mbProcessingValidLogItem = true;
                        return logItem;
                    }

                    mbProcessingValidLogItem = false;
                    continue;
                }

                // Continuation lines follow the verdict on the last dated entry. Lines before the
                // first dated entry are always dropped.
                if (mbProcessingValidLogItem)
                    return logItem;
            }

            return null;
        }

        static string DATE_FORMAT = "yyyy-MM-dd HH:mm";
        static int DATE_LENGTH = "yyyy-MM-dd HH:mm".Length;

        StreamReader mStreamReader;
        Predicate<DateTime> mDateFilter;

        bool mbProcessingValidLogItem;
    }
}
