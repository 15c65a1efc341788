/*
 * Starts an external program without shell execution and with MONO_PATH cleared in its
 * environment. If the first start throws, it retries once with the program path joined to the
 * application folder. It then either returns true at once or waits and reports success as exit
 * code zero.
 */
using System.Diagnostics;
using System.IO;

using  Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class ProcessExecutor
    {
        public static bool Execute(string program, string args, bool bWait,bool bNoWindow)
        {
            Process p=new Process();
            p.StartInfo.FileName = program;
            p.StartInfo.Arguments = args;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow=bNoWindow;
            p.StartInfo.EnvironmentVariables["MONO_PATH"] = string.Empty;
            try
            {
                p.Start();
            }
            catch (System.Exception)
            {
                // The retry is not wrapped in a try, so a second failure propagates to the caller.
                p.StartInfo.FileName = Path.Combine(ApplicationLocation.GetAppPath(), program);
                p.Start();
            }
            try
            {
                if (!bWait)
                    return true;
                p.WaitForExit();
                return p.ExitCode == 0;
            }
            finally
            {
                p.Close();
            }
        }
    }
}
