/*
 * Reports whether at least one process named NAME runs on this machine.
 */
using System.Diagnostics;

namespace Codice.Client.Common
{
    public class PlasticfsProcess : IPlasticfsProcess
    {
        public const string NAME = "plasticfs";
        public bool IsRunning()
        {
            return Process.GetProcessesByName(NAME).Length > 0;
        }
    }
}
