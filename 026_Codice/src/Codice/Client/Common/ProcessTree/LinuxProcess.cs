/*
 * Reads Linux procfs to give the process-tree code a parent pid and command line for a process.
 * Both read text files under /proc/<pid>/. When a file is missing, unreadable or malformed they
 * return null instead of throwing, and a null parent pid ends the walk up the tree in ProcessTree.
 */
using System;
using System.Globalization;
using System.IO;

using Codice.LogWrapper;

namespace Codice.Client.Common.ProcessTree
{
    internal class LinuxProcess
    {
        internal static int? GetParentPid(int pid)
        {
            string statFilePath = GetStatFilePathForProcess(pid);

            if (!File.Exists(statFilePath))
                return null;

            try
            {
                // The stat line is split on single spaces, and index 3 is the parent pid that
                // follows the pid, name and state fields.
                string[] statFields = File.ReadAllText(statFilePath).Split(' ');

                // Too few fields, or a field that is not an integer, gives null rather than a
                // wrong pid.
                if (statFields.Length <= PARENT_PID_IN_FIELD_INDEX)
                    return null;

                int parentPid;

                if (!Int32.TryParse(statFields[PARENT_PID_IN_FIELD_INDEX], out parentPid))
                    return null;

                return parentPid;
            }
            catch (Exception ex)
            {
                // Read errors are logged and the caller gets null.
                mLog.ErrorFormat("Cannot get parent pid for {0}: {1}", pid, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }

            return null;
        }

        internal static ProcessTreeNode BuildProcessTreeNode(
            System.Diagnostics.Process process)
        {
            return new ProcessTreeNode()
            {
                ProcessName = process.ProcessName,
                Id = process.Id,
                Command = GetCommand(process.Id)
            };
        }

        static string GetCommand(int pid)
        {
            try
            {
                string cmdLineFilePath = GetCmdLinePathForProcess(pid);

                if (!File.Exists(cmdLineFilePath))
                    return null;

                // The cmdline content is returned raw, and procfs separates its arguments with NUL
                // characters, which are kept.
                return File.ReadAllText(cmdLineFilePath);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Cannot get process command line for {0}: {1}", pid, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }

            return null;
        }

        static string GetStatFilePathForProcess(int pid)
        {
            // For pid 42 this gives "/proc/42/stat", and the invariant culture keeps the digits
            // plain.
            return LinuxProcess.RootPath + pid.ToString(CultureInfo.InvariantCulture) + StatFileName;
        }

        internal static string GetCmdLinePathForProcess(int pid)
        {
            // For pid 42 this gives "/proc/42/cmdline".
            return LinuxProcess.RootPath + pid.ToString(CultureInfo.InvariantCulture) + CmdLineFileName;
        }

        const string RootPath = "/proc/";
        const string StatFileName = "/stat";
        const string CmdLineFileName = "/cmdline";
        const int PARENT_PID_IN_FIELD_INDEX = 3;

        static readonly ILog mLog = LogManager.GetLogger("LinuxProcess");
    }
}
