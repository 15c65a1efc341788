/*
 * Extends the log4net file appender so that each calendar day of events goes to its own file,
 * named with a yyyyMMdd date, and deletes files that fall outside a window of days.
 * ActivateOptions splits the configured file name, swaps it for today's dated path and lets the
 * base class open it. Each append then checks event timestamps, and on a date change it closes the
 * file, opens that day's file and prunes old ones. Batches that span several days are sorted and
 * appended one day at a time. mCurrentDate is the state shared by all these steps: it names the
 * open file and anchors the retention window.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using log4net.Appender;
using log4net.Core;
using log4net.Util;
namespace Codice.LogWrapper
{
    // File appender that writes one log file per day.
    //
    // Older log files are *NOT* automatically moved outside of the
    // original folder. They are deleted after maxDays.
    //
    [Obfuscation(Exclude=true)]
    class DailyRollingFileAppender : FileAppender
    {
        public int MaxFileCount
        {
            get { return mMaxDays; }
            // Values of 1 or less become 1, so 0 or -5 both store 1, which keeps only the current
            // day's file; this setter writes the same field as MaxDays.
            set { mMaxDays = value <= 1 ? 1 : value; }
        }

        public int MaxDays
        {
            get { return mMaxDays; }
            // Clamped the same way; with 3, the current day's file and the two days before it are
            // kept.
            set { mMaxDays = value <= 1 ? 1 : value; }
        }

        /// <summary>
        /// When true the extension stays after the date (name.yyyyMMdd.ext); when false the whole
        /// file name is the base and the date goes last (name.ext.yyyyMMdd). It must be set before
        /// ActivateOptions, which reads it.
        /// </summary>
        public bool PreserveLogFileNameExtension
        {
            get { return mPreserveExtension; }
            set { mPreserveExtension = value; }
        }

        public override void ActivateOptions()
        {
            // The directory comes from the configured File before File is replaced below, so all
            // dated files live beside the configured path.
            mDirectoryInfo = new DirectoryInfo(Path.GetDirectoryName(
                SystemInfo.ConvertToFullPath(File)));

            CalculateFileNameParts();

            // Must be set before the path is built and before DeleteOldFiles, which measures the
            // window from it.
            mCurrentDate = DateTime.Today;
            File = LogfilePath.ForDate(
                mDirectoryInfo.FullName, mBaseFileName, mExtension, mCurrentDate);

            // The base class opens File here, so File must already hold the dated path.
            base.ActivateOptions();

            DeleteOldFiles();
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            HandleRollover(loggingEvent.TimeStamp);

            base.Append(loggingEvent);
        }

        protected override void Append(LoggingEvent[] loggingEvents)
        {
            // An empty batch writes nothing and does not roll.
            if (loggingEvents.Length == 0)
                return;

            if (AreAllEventsFromTheSameDate(loggingEvents))
            {
                AppendEventsForDay(loggingEvents);
                return;
            }

            AppendEventsForMultipleDays(loggingEvents);
        }

        static bool AreAllEventsFromTheSameDate(LoggingEvent[] loggingEvents)
        {
            if (loggingEvents.Length == 1)
                return true;

            DateTime firstEventDate = loggingEvents[0].TimeStamp.Date;
            for (int i = 1; i < loggingEvents.Length; i++)
            {
                if (loggingEvents[i].TimeStamp.Date == firstEventDate)
                    continue;

                return false;
            }
            return true;
        }

        void AppendEventsForDay(LoggingEvent[] loggingEvents)
        {
            HandleRollover(loggingEvents[0].TimeStamp);

            base.Append(loggingEvents);
        }

        void AppendEventsForMultipleDays(LoggingEvent[] loggingEvents)
        {
            // Sorts the caller's array in place by timestamp so each date forms a contiguous run;
            // dates D1, D2, D1 become D1, D1, D2 and are appended as the ranges [0,2) and [2,3).
            Array.Sort(loggingEvents, (x, y) => x.TimeStamp.CompareTo(y.TimeStamp));

            DateTime currentDate = loggingEvents[0].TimeStamp.Date;
            int startOfDay = 0;

            for (int i = 1; i < loggingEvents.Length; i++)
            {
                if (loggingEvents[i].TimeStamp.Date == currentDate)
                    continue;

                AppendEventRangeForDay(loggingEvents, startOfDay, i);

                startOfDay = i;
                currentDate = loggingEvents[i].TimeStamp.Date;
            }

            // The last run never meets a date change inside the loop, so it is flushed here.
            AppendEventRangeForDay(loggingEvents, startOfDay, loggingEvents.Length);
        }

        /// <summary>
        /// endOfDay is exclusive; the run is copied because the base Append takes a whole array.
        /// </summary>
        private void AppendEventRangeForDay(LoggingEvent[] loggingEvents, int startOfDay, int endOfDay)
        {
            LoggingEvent[] dayEvents = new LoggingEvent[endOfDay - startOfDay];
            Array.Copy(loggingEvents, startOfDay, dayEvents, 0, dayEvents.Length);
            AppendEventsForDay(dayEvents);
        }

        void HandleRollover(DateTime timeStamp)
        {
            // Any different date rolls, earlier as well as later, so an out-of-order event reopens
            // the older day's file in append mode.
            if (timeStamp.Date == mCurrentDate)
                return;

            // Updated before the path is built so the new file carries the event's date.
            mCurrentDate = timeStamp.Date;

            CloseFile();

            OpenFile(LogfilePath.ForDate(
                mDirectoryInfo.FullName, mBaseFileName, mExtension, mCurrentDate), true);

            DeleteOldFiles();
        }

        void DeleteOldFiles()
        {
            FileInfo[] allFiles = mDirectoryInfo.GetFiles(mFilesPattern);
            // Keeps MaxDays dates ending at the current one: with MaxDays 3 and current day D,
            // minimumDate is D-2, so files dated D-2, D-1 and D stay, and D-3 or older are
            // deleted.
            DateTime minimumDate = mCurrentDate.AddDays(1 - MaxDays);
            foreach (FileInfo file in allFiles)
            {
                // Files whose name holds no parsable date are judged by their last write time
                // instead.
                if (LogfilePath.ExtractDate(file, mExtension) < minimumDate)
                    DeleteFile(file);
            }
        }

        void DeleteFile(FileInfo file)
        {
            // Any exception from deleting is swallowed, so cleanup moves on to the next file and
            // does not interrupt logging.
            try
            {
                file.Delete();
            }
            catch (Exception)
            {
            }
        }

        void CalculateFileNameParts()
        {
            mBaseFileName = PreserveLogFileNameExtension ?
                Path.GetFileNameWithoutExtension(File) :
                Path.GetFileName(File);

            mExtension = PreserveLogFileNameExtension ?
                Path.GetExtension(File) :
                string.Empty;

            mFilesPattern = CalculatePidPrefixAndSuffix(mBaseFileName, mExtension);
        }

        static string CalculatePidPrefixAndSuffix(string baseFileName, string extension)
        {
            // If the current process id appears in the base name, it becomes a wildcard so that
            // files differing only in that spot also match and are pruned. Base srv-1234 under
            // process 1234 gives srv-*.* plus the extension; otherwise the result is srv-1234.*
            // plus it. Only the first occurrence is replaced.
            var processID = Process.GetCurrentProcess().Id.ToString();

            int processIdPosition = baseFileName.IndexOf(processID);
            if (processIdPosition == -1)
                return baseFileName = baseFileName + ".*" + extension;

            return
                baseFileName.Substring(0, processIdPosition) + "*" +
                baseFileName.Substring(processIdPosition + processID.Length) +
                ".*" + extension ;
        }

        static class LogfilePath
        {
            internal static string ForDate(
                string logDirectory, string baseFileName,
                string extension, DateTime timeStamp)
            {
                // Builds base.yyyyMMdd plus the extension, the layout that ExtractDate reads back.
                return Path.Combine(logDirectory, baseFileName + "." +
                    timeStamp.ToString(DATE_FORMAT) + extension);
            }

            internal static DateTime ExtractDate(FileInfo file, string extension)
            {
                // Takes the eight characters just before the extension, where ForDate puts the
                // date.
                string datePart = file.Name.Substring(
                    file.Name.Length - extension.Length - DATE_FORMAT.Length, DATE_FORMAT.Length);

                try
                {
                    return DateTime.ParseExact(
                        datePart, DATE_FORMAT, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    // When those characters are not a date, the file's last write time is used,
                    // time of day included.
                    return file.LastWriteTime;
                }
            }

            static string DATE_FORMAT = "yyyyMMdd";
        }

        DateTime mCurrentDate = DateTime.MinValue;
        int mMaxDays = 3;
        bool mPreserveExtension = false;

        string mBaseFileName;
        string mFilesPattern;
        string mExtension;
        DirectoryInfo mDirectoryInfo;
    }
}
