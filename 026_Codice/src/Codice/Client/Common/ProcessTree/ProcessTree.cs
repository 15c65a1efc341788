using System;
using System.Collections.Generic;
using System.Diagnostics;

using log4net;

namespace Codice.Client.Common.ProcessTree
{
    /// <summary>
    /// Provides with the complete tree of processes that the current process is in.
    /// For example, given the following running .NET console app:
    /// 
    /// Process1
    ///   |_ Process2
    ///       |_ CurrentProcess
    /// 
    /// CurrentProcess is owned by Process2 and Process2 is owned by Process1.
    /// 
    /// Invoking ProcessTree.Get() will return [Process1, Process2, CurrentProcess]. The last item of the list
    /// will be the current process and the first one will be the oldest one.
    /// 
    /// Use this class to collect information about the process that has launched your script so you can
    /// identify which process is invoked (running on a given Editor, a term or standalone) or gathering
    /// more information to provide better diagnose capabilities to your software.
    /// </summary>
    public static class ProcessTree
    {
        /// <summary>
        /// Returns an ordered list of ProcessTreeNode[] containing information about the processes
        /// in charge of launching the current process.
        /// </summary>
        /// <returns>An ordered list of ProcessTreeNode[] including the current process</returns>
        public static List<ProcessTreeNode> Get()
        {
            return GetForId(Process.GetCurrentProcess().Id);
        }

        static List<ProcessTreeNode> GetForId(int processId)
        {
            var result = new List<ProcessTreeNode>();
            List<int> processesPid = GetPidTree(processId);
            foreach (int pid in processesPid)
            {
                Process process = GetProcessById(pid);
                // Processes that have exited or can't be resolved are skipped, so the list may
                // have gaps in the chain.
                if (process == null) continue;

                ProcessTreeNode node = ProcessTreeNode.BuildFor(process);
                if (node == null) continue;

                result.Add(node);
            }

            return result;
        }

        /// <summary>
        /// Walks parents until the lookup returns null, then reverses the list so the oldest
        /// process comes first and the given pid last. The loop has no cycle or depth guard, so it
        /// relies on the platform lookup eventually returning null.
        /// </summary>
        private static List<int> GetPidTree(int pid)
        {
            int? parentId = pid;
            var result = new List<int>();
            while (parentId != null)
            {
                result.Add((int)parentId);
                parentId = ParentProcessPid.Get((int)parentId);
            }

            result.Reverse();
            return result;
        }

        static Process GetProcessById(int processId)
        {
            try
            {
                Process process = Process.GetProcessById(processId);

                // A process that has already exited is treated as unresolvable.
                if (process == null || process.HasExited)
                    return null;

                return process;
            }
            catch (Exception ex)
            {
                mLog.InfoFormat(
                    "Process with id {0} cannot be resolved: {1}. Skipping.",
                    processId, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }

            return null;
        }

        private static readonly ILog mLog = LogManager.GetLogger("ProcessTree");
    }
}
