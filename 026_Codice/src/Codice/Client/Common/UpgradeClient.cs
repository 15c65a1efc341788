/*
 * Starts the upgrader executable found next to the client application. It passes the workspace
 * server and the version of the assembly that defines CmCallContext. The process is started and
 * not waited on.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.Common
{
    public class UpgradeClient
    {
        public static void LaunchUpgrade()
        {
            string upgraderPath = GetUpgraderPath();
            string upgraderArgs = GetUpgraderArguments();

            ProcessStartInfo psi = new ProcessStartInfo(upgraderPath, upgraderArgs);

            Process upgraderProcess = new Process();
            upgraderProcess.StartInfo = psi;
            upgraderProcess.Start();
        }

        static string GetUpgraderPath()
        {
            string clientPath = ApplicationLocation.GetAppPath();
            return Path.Combine(clientPath, UPGRADER_FILENAME);
        }

        static string GetUpgraderArguments()
        {
            string server = ClientConfig.Get().GetWorkspaceServer();
            string version = typeof(CmCallContext).Assembly.GetName().Version.ToString();

            return string.Format("\"{0}\" {1} autostart",
                (server ?? string.Empty).Replace("\"", string.Empty), version);
        }

        const string UPGRADER_FILENAME = "plasticupd";
    }
}
