/*
 * Reports where the running assembly lives: GetAppPath gives its directory through
 * AssemblyLocation, and GetAppLocation gives its full file path.
 */
using System.Reflection;

namespace Codice.Utils
{
    public class ApplicationLocation
    {
        public static string GetAppPath()
        {
            return AssemblyLocation.GetAssemblyDirectory(Assembly.GetExecutingAssembly());
        }

        public static string GetAppLocation()
        {
            return Assembly.GetExecutingAssembly().Location;
        }
    }
}
