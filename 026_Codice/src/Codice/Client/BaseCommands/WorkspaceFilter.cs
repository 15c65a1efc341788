/*
 * Creates Filter objects that use the platform's path comparer and comparison, and builds paths
 * for configuration files inside a workspace or in the install configuration location.
 */
using System.IO;

using Codice.Client.Commands.Matcher;
using Codice.Client.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public static class WorkspaceFilter
    {
        public static Filter GetNewFilter()
        {
            return new Filter(
                PathHelper.GetPathComparer(),
                PathHelper.GetPathComparison(),
                PlatformIdentifier.IsWindows());
        }

        /// <summary>
        /// A null or empty workspace path gives null instead of a bare file name; otherwise
        /// Path.Combine joins the two parts.
        /// </summary>
        internal static string GetWorkspaceConfigurationFile(string wkPath, string fileName)
        {
            if (string.IsNullOrEmpty(wkPath))
                return null;

            return Path.Combine(wkPath, fileName);
        }

        internal static string GetInstallConfigurationFile(string fileName)
        {
            return ConfigFileLocation.GetConfigFilePath(fileName);
        }
    }
}
