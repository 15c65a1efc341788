/*
 * Launches an external tool as a separate process. It fills in the argument template, expands
 * environment variables in the command, logs the full command line and starts the process through
 * the shell. It returns true once the process has started, without waiting for it. If the start
 * throws, it reports the exception and returns false.
 */
using System;
using System.Diagnostics;

using static Codice.Client.Common.GuiMessage;
using Codice.LogWrapper;
using Codice.Client.Common.Threading;

using PlasticGui;

namespace PlasticGui.WorkspaceWindow.ExternalTools
{
    public static class LaunchExternalToolOperation
    {
        public static bool Run(
            ExternalTool tool,
            string objectName,
            string repository,
            string wkPath)
        {
            string formattedArgs = tool.GetFormattedArgs(objectName, repository, wkPath);

            // Expands %NAME% environment references in the command, so a command such as
            // %ProgramFiles%\tool.exe resolves to a real path. The arguments are not expanded.
            string fileName = System.Environment.ExpandEnvironmentVariables(tool.Command);

            mLog.InfoFormat("Executing the following process:{0}{1} {2}",
                System.Environment.NewLine, fileName, formattedArgs);

            return TryRun(fileName, formattedArgs);
        }

        static bool TryRun(string fileName, string arguments)
        {
            try
            {
                // With shell execute, the command can be anything the shell knows how to open, and
                // not only an executable.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = fileName,
                    Arguments = arguments,
                    UseShellExecute = true
                };

                Process.Start(startInfo);
                return true;
            }
            catch (Exception ex)
            {
                // The caller gets only false here. The exception has already been passed to the
                // shared handler.
                ExceptionsHandler.HandleException("LaunchExternalToolOperation", ex);
                return false;
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("LaunchExternalToolOperation");
    }
}
