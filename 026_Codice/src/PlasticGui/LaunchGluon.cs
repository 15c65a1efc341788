/*
 * Starts the Gluon executable as a separate process with the given argument string.
 */
using Codice.Client.BaseCommands;

namespace PlasticGui
{
    public static class LaunchGluon
    {
        public static void WithArgs(string args)
        {
            ProcessExecutor.Execute(GetProcessName.ForGluon(), args, false, false);
        }
    }
}
