/*
 * Symlinks count as supported on every non-Windows platform, and on Windows only when the client
 * configuration enables them.
 */
namespace Codice.Client.Common
{
    using Codice.Utils;

    public static class SymlinkSupport
    {
        public static bool IsUnixOrEnabled()
        {
            return !PlatformIdentifier.IsWindows() || Codice.Client.Common.ClientConfig.Get().IsSymlinkSupportEnabledOnWindows();
        }
    }
}
