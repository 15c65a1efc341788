/*
 * Picks the parent-pid lookup for the platform: Windows, then macOS, otherwise Linux. Null means
 * no known parent.
 */
using Codice.Utils;

namespace Codice.Client.Common.ProcessTree
{
    internal static class ParentProcessPid
    {
        public static int? Get(int pid)
        {
            if (PlatformIdentifier.IsWindows())
                return WindowsProcess.GetParentPid(pid);

            if (PlatformIdentifier.IsMac())
                return MacProcess.GetParentPid(pid);

            return LinuxProcess.GetParentPid(pid);
        }
    }
}
