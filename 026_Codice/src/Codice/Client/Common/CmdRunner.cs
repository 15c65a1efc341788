using System.Diagnostics;
using System.Text;

namespace Codice.Client.Common
{
    /// <summary>
    /// Runs a command and waits for it, reading its output and error streams on their own threads
    /// so that a full pipe never blocks it.
    /// </summary>
    public static class CmdRunner
    {
        /// <summary>
        /// command holds the executable and, optionally, its arguments as one string.
        /// </summary>
        public static ProcessResult ExecuteCommandInThreadWithResult(string[] command)
        {
            return ExecuteCommandInThreadWithResult(command, null);
        }

        public static ProcessResult ExecuteCommandInThreadWithResult(
            string[] command, string workingDirectory)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(
                command[0], command.Length > 1 ? command[1] : string.Empty);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            if (!string.IsNullOrEmpty(workingDirectory))
                startInfo.WorkingDirectory = workingDirectory;

            StringBuilder output = new StringBuilder();
            StringBuilder error = new StringBuilder();

            using (Process process = new Process())
            {
                process.StartInfo = startInfo;
                process.OutputDataReceived += (sender, e) => AppendLine(output, e.Data);
                process.ErrorDataReceived += (sender, e) => AppendLine(error, e.Data);

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();

                return new ProcessResult(output.ToString(), error.ToString(), process.ExitCode);
            }
        }

        static void AppendLine(StringBuilder builder, string line)
        {
            if (line == null)
                return;

            lock (builder)
            {
                builder.AppendLine(line);
            }
        }
    }
}
