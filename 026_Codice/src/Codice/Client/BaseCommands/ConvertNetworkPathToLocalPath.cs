/*
 * Maps a UNC share path onto a mapped drive by querying WMI for mapped logical disks, so callers
 * get a drive-letter path when a mapping covers it. If the path is not a network share path, no
 * mapping matches, or the query throws, the input comes back unchanged.
 */
using System;
using System.Management;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    public static class ConvertNetworkPathToLocalPath
    {
        public static string ConvertIfNeeded(
            string path)
        {
            if (!PlasticNetworkShare.IsNetworkSharePath(path))
                return path;

            return Convert(path);
        }

        static string Convert(string uncPath)
        {
            try
            {
                ManagementObjectSearcher searcher;
                searcher = new ManagementObjectSearcher(
                     @"root\CIMV2", "SELECT * FROM Win32_MappedLogicalDisk");

                // The first mapped disk whose ProviderName contains the path wins, and the
                // remaining disks are not checked.
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    string sharedFolder = queryObj["ProviderName"] as string;

                    if (!Codice.Client.Common.PathHelper.IsContainedOn(
                            uncPath, sharedFolder))
                        continue;

                    // The share prefix is swapped for the drive: "\\srv\share\dir\a.txt" with
                    // ProviderName "\\srv\share" and DeviceID "Z:" gives "Z:" + "\dir\a.txt".
                    string extra = uncPath.Substring(sharedFolder.Length);
                    string localDrive = queryObj["DeviceID"] as string;

                    return localDrive + extra;
                }

                return uncPath;
            }
            catch (Exception e)
            {
                mLog.InfoFormat("There was an error calculating the local path " +
                    "from the UNC path. Error: {0}", e.Message);

                return uncPath;
            }
        }

        static readonly ILog mLog = LogManager.GetLogger(
            "ConvertNetworkPathToLocalPath");
    }
}
