/*
 * Starts the GluonX or PlasticX executable as a separate process. It either opens a given
 * workspace by its client path or, when no workspace is given, passes --configure. Both classes
 * have the same shape and differ only in the process name they launch.
 */
using Codice.Client.BaseCommands;
using Codice.CM.Common;

namespace PlasticGui
{
    public static class LaunchGluonX
    {
        public static void InWorkspace(
            WorkspaceInfo wkInfo)
        {
            // A null workspace is valid input: it sends --configure instead of a --wk argument.
            if (wkInfo == null)
            {
                WithArgs("--configure");
                return;
            }

            // ClientPath is quoted so that a path with spaces stays one argument.
            WithArgs("--wk=\"" + wkInfo.ClientPath + "\"");
        }

        public static void WithArgs(string args)
        {
            ProcessExecutor.Execute(GetProcessName.ForGluonX(), args, false, false);
        }
    }

    public static class LaunchPlasticX
    {
        public static void InWorkspace(
            WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
            {
                WithArgs("--configure");
                return;
            }

            // Quoted as in LaunchGluonX, so a path with spaces stays one argument; C:\my wk
            // becomes --wk="C:\my wk".
            WithArgs("--wk=\"" + wkInfo.ClientPath + "\"");
        }

        public static void WithArgs(string args)
        {
            ProcessExecutor.Execute(GetProcessName.ForPlasticX(), args, false, false);
        }
    }
}
