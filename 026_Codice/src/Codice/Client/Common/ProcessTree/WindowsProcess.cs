/*
 * Looks up Windows process details through WMI queries on win32_process: the parent pid of a given
 * pid, and a process's command line, which BuildProcessTreeNode joins with the process name and id
 * into a ProcessTreeNode. Each query builds its text from the numeric process id and reads only
 * the first returned row. Any exception becomes a logged error and a null result, so callers must
 * handle null both for failures and for processes that return no row.
 */
using System;
using System.Diagnostics;
using System.Management;

using log4net;

namespace Codice.Client.Common.ProcessTree
{
    internal class WindowsProcess
    {
        internal static int? GetParentPid(int pid)
        {
            string query = string.Format(
                "select parentprocessid from win32_process where processid = {0}",
                pid);

            try
            {
                // Only the first row is read; an empty result set falls through to the final null.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection queryCollection = searcher.Get())
                    foreach (ManagementBaseObject obj in queryCollection)
                    {
                        object property = obj.Properties["parentprocessid"].Value;

                        // A row whose parentprocessid is null yields null rather than a number.
                        if (property == null)
                            return null;

                        return Convert.ToInt32(property);
                    }
            }
            catch (Exception ex)
            {
                // The message is logged at error level, the stack trace only at debug level.
                mLog.ErrorFormat("Cannot get parent pid for {0}: {1}", pid, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }

            return null;
        }

        internal static ProcessTreeNode BuildProcessTreeNode(Process process)
        {
            return new ProcessTreeNode
            {
                ProcessName = process.ProcessName,
                Id = process.Id,
                Command = GetCommandLine(process)
            };
        }

        private static string GetCommandLine(Process process)
        {
            string query = string.Format(
                "select commandline FROM win32_process where processid = {0}",
                process.Id);

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection queryCollection = searcher.Get())
                    foreach (ManagementBaseObject obj in queryCollection)
                    {
                        object property = obj.Properties["commandline"].Value;

                        // Convert.ToString turns a null commandline value into an empty string,
                        // not null.
                        return Convert.ToString(property);
                    }
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Cannot get process command line for {0}: {1}", process.ProcessName, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }

            return null;
        }

        static readonly ILog mLog = LogManager.GetLogger("WindowsProcess");
    }
}
