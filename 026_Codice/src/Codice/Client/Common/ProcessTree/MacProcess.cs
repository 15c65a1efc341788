/*
 * Gets the parent pid and command line of a macOS process. The parent pid comes from calling
 * libproc's proc_pidinfo with the PROC_PIDTASKALLINFO flavor into a managed copy of the native
 * proc_taskallinfo layout, then reading pbi_ppid. The command line comes from running ps. Both
 * return null on failure, so ProcessTree stops its walk or keeps a node without a command. The
 * structs must keep the native header's exact field order, types and sizes, because proc_pidinfo
 * fills them byte by byte.
 */
using System;
using System.Runtime.InteropServices;

using Codice.Utils;
using log4net;

namespace Codice.Client.Common.ProcessTree
{
    internal class MacProcess
    {
        internal static int? GetParentPid(int pid)
        {
            proc_taskallinfo? info = GetProcessInfoById(pid);
            if (info == null)
                return null;

            // pbi_ppid is unsigned in the native struct and is cast to int for the caller.
            return (int)info.Value.pbsd.pbi_ppid;
        }

        /// <summary>
        /// The pointer signature lets the struct be filled in place. bufferSize tells the native
        /// side how many bytes it may write.
        /// </summary>
        [DllImport("libproc", SetLastError = true)]
        private static extern unsafe int proc_pidinfo(int pid, int flavor, ulong arg,
                                                 proc_taskallinfo* buffer, int bufferSize);

        internal static ProcessTreeNode BuildProcessTreeNode(
            System.Diagnostics.Process process)
        {
            return new ProcessTreeNode()
            {
                ProcessName = process.ProcessName,
                Id = process.Id,
                Command = GetCommand(process)
            };
        }

        static string GetCommand(System.Diagnostics.Process process)
        {
            try
            {
                // Runs ps with an empty column header, so the output is only that pid's command
                // line. The option and pid travel together in one argument string.
                ProcessResult result = CmdRunner.ExecuteCommandInThreadWithResult(
                    new string[] { "ps", "-o command= " + process.Id });

                // Any error text is logged and falls through to null. Otherwise the output is
                // trimmed of its trailing newline.
                if (!string.IsNullOrEmpty(result.Error))
                    mLog.ErrorFormat("Cannot get process command line for {0}: {1} ({2})", process.ProcessName, result.Error, result.ErrorCode);
                else
                    return result.Output.Trim();
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Cannot get process command line for {0}: {1}", process.ProcessName, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }

            return null;
        }

        static unsafe proc_taskallinfo? GetProcessInfoById(int pid)
        {
            // Negative pids are rejected before the native call.
            if (pid < 0)
                return null;

            proc_taskallinfo info;
            // The buffer size is the managed struct size, so it must equal the native struct size
            // for the check below to pass.
            int buffersize = sizeof(proc_taskallinfo);

            info = new proc_taskallinfo();
            // The struct is a local value, so its address stays fixed for the whole native call.
            int retVal = proc_pidinfo(pid, PROC_PIDTASKALLINFO, 0, &info, buffersize);

            // proc_pidinfo returns the number of bytes it wrote. Anything other than the full
            // struct size, including zero or a failure value, means the data cannot be used, so
            // null is returned.
            if (retVal != buffersize)
                return null;

            return info;
        }

        //Sourced from Libc/sys/proc_info.h

        unsafe struct proc_bsdinfo
        {
            internal uint pbi_flags;                // 64bit; emulated etc
            internal uint pbi_status;
            internal uint pbi_xstatus;
            internal uint pbi_pid;
            internal uint pbi_ppid;                 // 16
            internal uint pbi_uid;
            internal uint pbi_gid;
            internal uint pbi_ruid;
            internal uint pbi_rgid;                 // 32
            internal uint pbi_svuid;
            internal uint pbi_svgid;
            internal uint reserved;
            /// <summary>
            /// Fixed buffers keep the name bytes inline, so the struct's size and the offsets after
            /// it match the native layout.
            /// </summary>
            internal fixed byte pbi_comm[MAXCOMLEN]; // 48
            internal fixed byte pbi_name[2 * MAXCOMLEN]; // empty if no name is registered

            internal uint pbi_nfiles;
            internal uint pbi_pgid;
            internal uint pbi_pjobc;
            internal uint e_tdev;           /* controlling tty dev */
            internal uint e_tpgid;          /* tty process group id */
            internal int pbi_nice;
            internal ulong pbi_start_tvsec;
            internal ulong pbi_start_tvusec;
        }

        struct proc_taskinfo  // 96 bytes
        {
            internal ulong pti_virtual_size;   // virtual memory size (bytes)
            internal ulong pti_resident_size;   // resident memory size (bytes)
            internal ulong pti_total_user;     // total time
            internal ulong pti_total_system;
            internal ulong pti_threads_user;   // existing threads only
            internal ulong pti_threads_system;
            internal int pti_policy;        // default policy for new threads
            internal int pti_faults;        // number of page faults
            internal int pti_pageins;       // number of actual pageins
            internal int pti_cow_faults;    // number of copy-on-write faults
            internal int pti_messages_sent; // number of messages sent
            internal int pti_messages_received; // number of messages received
            internal int pti_syscalls_mach; // number of mach system calls
            internal int pti_syscalls_unix; // number of unix system calls
            internal int pti_csw;           // number of context switches
            internal int pti_threadnum;     // number of threads in the task
            internal int pti_numrunning;    // number of running threads
            internal int pti_priority;      // task priority
        }

        struct proc_taskallinfo  // 232 bytes
        {
            /// <summary>
            /// The BSD part comes first and the task part second, matching the native order that
            /// the combined size depends on.
            /// </summary>
            internal proc_bsdinfo pbsd;
            internal proc_taskinfo ptinfo;
        }

        const int MAXCOMLEN = 16;
        const int PROC_PIDTASKALLINFO = 2;

        private static readonly ILog mLog = LogManager.GetLogger("MacProcess");
    }
}
