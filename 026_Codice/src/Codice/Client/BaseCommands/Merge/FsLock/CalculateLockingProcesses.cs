using System;
using System.Collections.Generic;
using System.IO;

using Mono.Unix;

namespace Codice.Client.BaseCommands.Merge.FsLock
{
    /// <summary>
    /// Finds which process holds each of some files open, looking at the open file descriptors
    /// under /proc. The result is in step with the files: a null entry means no process was
    /// found for that file; a null result means the system gives no such information.
    /// </summary>
    internal static class CalculateLockingProcesses
    {
        internal class ProcessInfo
        {
            internal string ApplicationName;
            internal string FilePath;
            internal int ProcessId;
        }

        internal static List<ProcessInfo> Calculate(List<string> files)
        {
            if (!Directory.Exists(PROC_DIR))
                return null;

            List<ProcessInfo> result = new List<ProcessInfo>(files.Count);
            List<string> fullPaths = new List<string>(files.Count);

            foreach (string file in files)
            {
                result.Add(null);
                fullPaths.Add(Path.GetFullPath(file));
            }

            foreach (string processDir in Directory.GetDirectories(PROC_DIR))
            {
                int processId;
                if (!int.TryParse(Path.GetFileName(processDir), out processId))
                    continue;

                foreach (string openFile in GetOpenFiles(processDir))
                {
                    int index = fullPaths.IndexOf(openFile);

                    if (index == -1 || result[index] != null)
                        continue;

                    result[index] = BuildProcessInfo(processDir, processId);
                }
            }

            return result;
        }

        static List<string> GetOpenFiles(string processDir)
        {
            List<string> result = new List<string>();

            try
            {
                foreach (string fd in Directory.GetFiles(Path.Combine(processDir, "fd")))
                    result.Add(new UnixSymbolicLinkInfo(fd).ContentsPath);
            }
            catch (Exception)
            {
                // Processes of other users, or gone meanwhile, can't be read.
            }

            return result;
        }

        static ProcessInfo BuildProcessInfo(string processDir, int processId)
        {
            ProcessInfo result = new ProcessInfo();
            result.ProcessId = processId;

            try
            {
                result.ApplicationName = File.ReadAllText(Path.Combine(processDir, "comm")).Trim();
                result.FilePath = new UnixSymbolicLinkInfo(Path.Combine(processDir, "exe")).ContentsPath;
            }
            catch (Exception)
            {
                // The id alone still tells which process it is.
            }

            return result;
        }

        const string PROC_DIR = "/proc";
    }
}
