/*
 * Client exception for missing client configuration, carrying its error key, the file path, and a
 * GUI application name chosen for Windows, for macOS, or for any other platform.
 */
using Codice.Utils;

namespace Codice.Client.Common
{
    public class NotConfiguredClientException : CmClientException
    {
        public NotConfiguredClientException(string fileName)
            : base(ERROR_KEY, fileName, GetGuiAppNameOsDependant()) { }

        static string GetGuiAppNameOsDependant()
        {
            if (PlatformIdentifier.IsWindows())
                return "plastic";

            if (PlatformIdentifier.IsMac())
                return "macplastic";

            return "gtkplastic";
        }

        const string ERROR_KEY = "ERROR_CLIENTCONFIGNOTFOUND";
    }
}
