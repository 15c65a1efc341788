/*
 * Hands an address to the operating system's shell so the program registered for it opens it,
 * either logging or raising any failure.
 */
using System;
using System.Diagnostics;

using Codice.LogWrapper;

namespace Codice.Utils
{
    /// <summary>
    /// Opens an address in the user's default browser.
    /// </summary>
    public static class OpenBrowser
    {
        public static void TryOpen(string url)
        {
            try
            {
                // Any exception is logged here and not rethrown, so callers go on whether or not
                // the browser opened.
                OpenThrowOnError(url);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Unable to open {0}: {1}", url, ex.Message);
            }
        }

        public static void OpenThrowOnError(string url)
        {
            ProcessStartInfo psi = new ProcessStartInfo(url);
            psi.UseShellExecute = true;
            Process.Start(psi);
        }

        static readonly ILog mLog = LogManager.GetLogger("OpenBrowser");
    }
}
