/*
 * Copies recent log entries into a folder. Paths come from the file appenders in three logging
 * config files plus their rotated ".1" and ".2" siblings. For cloud or DVCS editions a server
 * debug log is added too. Each file is filtered through LogFileReader to entries from a given time
 * onward and written to a timestamped copy. A failure on one file is logged and the rest are still
 * copied.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.Common.Logging
{
    public class LogFileExporter
    {
        public static void SaveRelevantLogs(DateTime since, string destinationDirectory, bool bCloudOrDvcsEdition)
        {
            // A start time in the future can match no entry, so nothing is done.
            if (since > DateTime.Now)
                return;

            if (!Directory.Exists(destinationDirectory))
            {
                mLog.ErrorFormat("Unable to export log files as directory " +
                    "'{0}' does not exist", destinationDirectory);

                return;
            }

            string plasticLogConfFilePath =  ConfigFileLocation.GetConfigFilePath("plastic.log.conf");
            string gluonLogConfFilePath = ConfigFileLocation.GetConfigFilePath("gluon.log.conf");
            string cmLogConfigFilePath = ConfigFileLocation.GetConfigFilePath("cm.log.conf");

            IList<string> logFilePaths = new List<string>();
            AddLogFilePaths(logFilePaths, LogFileFinder.GetLoggingPaths(plasticLogConfFilePath));
            AddLogFilePaths(logFilePaths, LogFileFinder.GetLoggingPaths(gluonLogConfFilePath));
            AddLogFilePaths(logFilePaths, LogFileFinder.GetLoggingPaths(cmLogConfigFilePath));
            if (bCloudOrDvcsEdition)
            {
                // Resolves to ../server/plastic.debug.log.txt relative to the application folder.
                // Unlike the config-derived paths it is added without an existence check, so a
                // missing file fails inside the copy loop and is only logged.
                string SrvplasticCloudlogFilePath = Path.Combine(ApplicationLocation.GetAppPath(), Path.Combine("..",Path.Combine("server", "plastic.debug.log.txt")));
                logFilePaths.Add(SrvplasticCloudlogFilePath);
            }

            foreach (string logFilePath in logFilePaths)
            {
                try
                {
                    CopyRelevantLogs(logFilePath, since, destinationDirectory);
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Failed to copy relevant logs since '{0}' to " +
                        "'{1}': {2}", since, destinationDirectory, ex.Message);

                    mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
                }
            }
        }

        static void AddLogFilePaths(IList<string> logFilePaths, List<string> basePaths)
        {
            foreach(string log in basePaths)
            {
                // Only paths that exist on disk are added, for the base file and its two rotated
                // copies.
                AddLogFilePath(logFilePaths, log);
                AddLogFilePath(logFilePaths, log + ".1");
                AddLogFilePath(logFilePaths, log + ".2");
            }
        }

        static void AddLogFilePath(IList<string> logFilePaths, string path)
        {
            if (File.Exists(path))
                logFilePaths.Add(path);
        }

        static void CopyRelevantLogs(string logFile, DateTime since, string destinationDirectory)
        {
            string filename = Path.GetFileName(logFile);
            // The copy is named after the original plus "_" and the current time to
            // ten-thousandths of a second, so "cm.log.txt" becomes "cm.log.txt_" followed by 18
            // digits.
            string destinationfile = Path.Combine(destinationDirectory, filename + "_" + DateTime.Now.ToString(TIMESTAMP_PATTERN));

            StreamWriter writer = File.CreateText(destinationfile);

            LogFileReader reader = new LogFileReader(
                logFile, delegate(DateTime logTime) {
                    // Keeps entries stamped at or after since. The reader passes continuation
                    // lines along with the entry they belong to.
                    return logTime >= since;
                });

            try
            {
                string logItem;

                while((logItem = reader.ReadLine()) != null)
                {
                    writer.WriteLine(logItem);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();

                if (writer != null)
                    writer.Close();
            }

            // When no entry matched, the empty copy is removed, so only files with content remain.
            if (new FileInfo(destinationfile).Length == 0)
                File.Delete(destinationfile);
        }

        static ILog mLog = LogManager.GetLogger("HelpMeLogFileExporter");

        private const string TIMESTAMP_PATTERN = "yyyyMMddHHmmssffff";
    }
}
