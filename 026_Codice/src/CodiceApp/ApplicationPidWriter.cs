/*
 * Writes and removes a temp-folder file, named by the caller, that holds this process's id. Write
 * and delete errors are logged at info level with the stack trace and do not reach the caller.
 */
using System;
using System.IO;

using Codice.LogWrapper;

namespace CodiceApp
{
    public static class ApplicationPidWriter
    {
        public static void WritePidFile(string fileName)
        {
            string pidFilePath = GetPidFilePath(fileName);
            try
            {
                File.WriteAllText(pidFilePath, ApplicationPid.GetPid());
            }
            catch (Exception e)
            {
                mLog.InfoFormat(
                    "The pid file '{0}' cannot be written. Error:{1}{2}{3}",
                    pidFilePath, e.Message, Environment.NewLine, e.StackTrace);
            }
        }

        public static void DeletePidFile(string fileName)
        {
            string pidFilePath = GetPidFilePath(fileName);
            try
            {
                // File.Delete does not throw when the file is already absent, so deleting twice is
                // harmless.
                File.Delete(pidFilePath);
            }
            catch (Exception e)
            {
                mLog.InfoFormat("The pid file '{0}' cannot be deleted. Error:{1}{2}{3}",
                    pidFilePath, e.Message, Environment.NewLine, e.StackTrace);
            }
        }

        private static string GetPidFilePath(string fileName)
        {
            // Both operations build the path this same way, so a delete targets the file that was
            // written earlier.
            return Path.Combine(Path.GetTempPath(), fileName);
        }

        private static readonly ILog mLog = LogManager.GetLogger("App");
    }
}
