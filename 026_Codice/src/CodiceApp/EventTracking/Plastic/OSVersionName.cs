using System;

namespace CodiceApp.EventTracking.Plastic
{
    /// <summary>
    /// The operating system name and version that the ping events carry.
    /// </summary>
    public static class OSVersionName
    {
        public static string GetOSVersionName()
        {
            return Environment.OSVersion.VersionString;
        }
    }
}
