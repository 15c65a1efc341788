using System;
using System.IO;

namespace Codice.Utils
{
    /// <summary>
    /// Tells the operating system and runtime the code runs on.
    /// </summary>
    public static class PlatformIdentifier
    {
        public static bool IsWindows()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.WinCE:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Mono reports macOS as Unix, so the system folders tell it apart from Linux.
        /// </summary>
        public static bool IsMac()
        {
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
                return true;

            if (Environment.OSVersion.Platform != PlatformID.Unix)
                return false;

            return Directory.Exists("/System/Library/CoreServices") &&
                Directory.Exists("/Applications");
        }

        public static bool IsRunningUnderMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }
    }
}
