/*
 * Application names for each platform, with one constant each for Windows, Mac and Linux.
 */
namespace Codice.Client.Common
{
    static class AppDisplayNameForException
    {
        public const string WINDOWS = "plastic";
        public const string MAC = "macplastic";
        public const string LINUX = "gtkplastic";
    }
}
