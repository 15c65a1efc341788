/*
 * Holds the id, name and command line of one process in the tree, and builds it with the lookup
 * for the current platform. Any failure is turned into null so that the tree can skip that
 * process.
 */
using System;

using log4net;

using Codice.Utils;

namespace Codice.Client.Common.ProcessTree
{
    /// <summary>
    /// Class that stores relevant information about a process that's part of a ProcessTreeNode[]. 
    /// </summary>
    public class ProcessTreeNode
    {
        public int    Id;
        public string ProcessName;
        /// <summary>
        /// Null when the command line could not be read.
        /// </summary>
        public string Command;

        public static ProcessTreeNode BuildFor(System.Diagnostics.Process process)
        {
            try
            {
                if (PlatformIdentifier.IsWindows())
                    return WindowsProcess.BuildProcessTreeNode(process);

                if (PlatformIdentifier.IsMac())
                    return MacProcess.BuildProcessTreeNode(process);

                // Assuming it's Linux.
                return LinuxProcess.BuildProcessTreeNode(process);
            } catch (Exception ex)
            {
                // The exception is logged at info level and null is returned, and
                // ProcessTree.GetForId skips that null instead of failing the whole tree.
                mLog.InfoFormat(
                    "Process with id {0} cannot be resolved: {1}. Skipping.",
                    process.Id, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }

            return null;
        }

        private static readonly ILog mLog = LogManager.GetLogger("ProcessTreeNode");
    }
}
