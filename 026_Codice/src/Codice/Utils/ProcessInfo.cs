/*
 * Builds plain-text diagnostic reports for the running process. GetProcessInfo reads one Process
 * snapshot and the thread pool's available-thread counts into a two-column table. GetGCInfo lists
 * collection counts per generation and the managed heap size. Both methods share BytesToMb to turn
 * byte counts into megabyte figures. They hold no state, so they can be called in any order and as
 * often as needed.
 */
using System;

namespace Codice.Utils
{
    ///<summary>
    /// Gets current process information usage
    ///</summary>
    public static class ProcessInfo
    {
        /// <summary>
        /// The report is built from the single Process object taken below, so every figure
        /// describes the current process at the time of this call.
        /// </summary>
        public static string GetProcessInfo() 
        {
            System.Diagnostics.Process proc = System.Diagnostics.Process.GetCurrentProcess();

            if (proc == null)
                return string.Empty;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendFormat("PROCESS INFO").AppendLine();

            // The label is left-aligned in a 25-character field and the value right-aligned in a
            // 20-character field, with a tab between them; every row reuses this layout so the
            // columns line up under the header.
            sb.AppendFormat("{0, -25}\t{1,20}",
                "Entry", "Value").AppendLine();
            sb.AppendFormat("========================\t=======================").AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20}",
                "Proc Id", proc.Id).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20}",
                "Handle count", proc.HandleCount).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20}",
                "Thread count", proc.Threads.Count).AppendLine();

            // The format "0,0.00" adds thousands separators and two decimals, so 1294467072 bytes
            // becomes 1234.5 and prints as "1,234.50 Mb" (separators follow the current culture).
            sb.AppendFormat("{0, -25}\t{1,20:0,0.00} Mb",
                "Non paged system mem", BytesToMb(proc.NonpagedSystemMemorySize64)).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20:0,0.00} Mb",
                "Paged mem size", BytesToMb(proc.PagedMemorySize64)).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20:0,0.00} Mb",
                "Paged system mem size", BytesToMb(proc.PagedSystemMemorySize64)).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20:0,0.00} Mb",
                "Peak paged mem size", BytesToMb(proc.PeakPagedMemorySize64)).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20:0,0.00} Mb",
                "Peak virtual mem size", BytesToMb(proc.PeakVirtualMemorySize64)).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20:0,0.00} Mb",
                "Peak working set", BytesToMb(proc.PeakWorkingSet64)).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20:0,0.00} Mb",
                "Private mem size", BytesToMb(proc.PrivateMemorySize64)).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20:0,0.00} Mb",
                "Virtual mem size", BytesToMb(proc.VirtualMemorySize64)).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20:0,0.00} Mb",
                "Working set", BytesToMb(proc.WorkingSet64)).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20}",
                "Start time", proc.StartTime).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20}",
                "Privileged proc time", proc.PrivilegedProcessorTime).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20}",
                "User proc time", proc.UserProcessorTime).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20}",
                "Total proc time", proc.TotalProcessorTime).AppendLine();

            int workerThreads;
            int portThreads;
            // These are not idle threads: GetAvailableThreads reports how many more worker and I/O
            // completion threads the pool can start before it reaches its maximum.
            System.Threading.ThreadPool.GetAvailableThreads(out workerThreads, out portThreads);

            sb.AppendFormat("{0, -25}\t{1,20}",
                "Free worker threads", workerThreads).AppendLine();

            sb.AppendFormat("{0, -25}\t{1,20}",
                "Free IO threads", portThreads).AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// CollectionCount gives the number of collections of each generation since the process
        /// started, and GetTotalMemory(false) reads the heap size without forcing a collection
        /// first.
        /// </summary>
        public static string GetGCInfo()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Starts with an empty line, so the block stays separate when it is appended after
            // other report text.
            sb.AppendFormat("").AppendLine();
            sb.AppendFormat("GARBAGE COLLECTOR USAGE").AppendLine();
            sb.AppendFormat("=======  ================").AppendLine();

            sb.AppendFormat("GC-Gen0  {0,16}", GC.CollectionCount(0)).AppendLine();
            sb.AppendFormat("GC-Gen1  {0,16}", GC.CollectionCount(1)).AppendLine();
            sb.AppendFormat("GC-Gen2  {0,16}", GC.CollectionCount(2)).AppendLine();

            sb.AppendFormat("GC total memory {0:0,0.00} Mb",
                BytesToMb(GC.GetTotalMemory(false))).AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Float division keeps the fraction that long division would drop: 5767168 bytes gives
        /// 5.5, not 5.
        /// </summary>
        static float BytesToMb(long bytes)
        {
            return bytes / 1024f / 1024f;
        }
    }
}
