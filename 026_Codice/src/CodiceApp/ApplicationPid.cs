/*
 * Returns the current process id as decimal text.
 */
using System.Diagnostics;

namespace CodiceApp
{
    public static class ApplicationPid
    {
        public static string GetPid()
        {
            return Process.GetCurrentProcess().Id.ToString();
        }
    }
}
