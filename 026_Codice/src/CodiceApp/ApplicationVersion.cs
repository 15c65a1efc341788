/*
 * Reads the version of the executing assembly's name, either as a Version object or as its dotted
 * string form.
 */
using System.Reflection;

namespace CodiceApp
{
    public static class ApplicationVersion
    {
        public static System.Version GetExecutingAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        public static string GetExecutingAssemblyVersionString()
        {
            return GetExecutingAssemblyVersion().ToString();
        }
    }
}
