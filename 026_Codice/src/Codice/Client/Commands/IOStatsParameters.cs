/*
 * Holds the options of an iostats run as public fields with defaults, lets a caller set the
 * numeric ones from command-line strings through the Set methods, and answers which tests were
 * chosen and whether network tests can run. Every Set method funnels its string through the one
 * Parse helper, so all of them share the same positive-integer rule and the same error text.
 */
using System;

using Codice.Utils;

namespace Codice.Client.Commands
{
    /// <summary>
    /// What an iostats run measures and with which sizes: network upload and download against
    /// the server, a disk test, and the system disk and network usage, sampled every interval
    /// for the display time. A Set method given a value that is not a positive number throws,
    /// naming the option.
    /// </summary>
    public class IOStatsParameters
    {
        public IOStatsParameters(string server)
        {
            Server = server;
        }

        public readonly string Server;

        public bool PerformNetworkUpload;
        public bool PerformNetworkDownload;
        public bool PerformDiskTest;
        public bool SystemDiskUsage;
        public bool SystemNetworkUsage;
        public string DiskTestPath;

        /// <summary>
        /// Defaults used when no option overrides them: 1024 KB packets, 16 MB of network data, one
        /// iteration, 512 MB on disk, and usage shown for 30 seconds sampled every 5.
        /// </summary>
        public int PacketSizeKBytes = 1024;
        public int NetDataSizeMBytes = 16;
        public int NetworkTestIterations = 1;
        public int DiskDataSizeMBytes = 512;
        public int SystemUsageDisplayTimeInSeconds = 30;
        public int SystemUsageDisplayTimeIntervalInSeconds = 5;

        public bool IsRunningUnderMono
        {
            // Asks the platform on every read; the result is not stored.
            get { return PlatformIdentifier.IsRunningUnderMono(); }
        }

        public bool HasNetworkTestsToExecute()
        {
            return PerformNetworkUpload || PerformNetworkDownload;
        }

        public bool HasTestsToExecute()
        {
            // The two system usage flags count as tests too, so a run with only usage sampling
            // still has something to execute.
            return HasNetworkTestsToExecute() || PerformDiskTest ||
                SystemDiskUsage || SystemNetworkUsage;
        }

        public bool CanExecuteNetworkTests()
        {
            // Only the server string is checked: a null or empty server rules out network tests
            // even when upload or download is selected, and HasTestsToExecute does not look at it.
            return !string.IsNullOrEmpty(Server);
        }

        public void SetPacketSize(string option, string value)
        {
            PacketSizeKBytes = Parse(option, value);
        }

        public void SetNetDataSize(string option, string value)
        {
            NetDataSizeMBytes = Parse(option, value);
        }

        public void SetNetworkTestIterations(string option, string value)
        {
            NetworkTestIterations = Parse(option, value);
        }

        public void SetDiskDataSize(string option, string value)
        {
            DiskDataSizeMBytes = Parse(option, value);
        }

        public void SetSystemDisplayTime(string option, string value)
        {
            SystemUsageDisplayTimeInSeconds = Parse(option, value);
        }

        public void SetSystemDisplayTimeInterval(string option, string value)
        {
            SystemUsageDisplayTimeIntervalInSeconds = Parse(option, value);
        }

        static int Parse(string option, string value)
        {
            int result;
            // Zero, negatives, non-numbers, null and values beyond int range all throw: "16" gives
            // 16, while "0", "-3", "abc" or "99999999999" raise an ArgumentException whose message
            // quotes the value and the option.
            if (!int.TryParse(value, out result) || result <= 0)
                throw new ArgumentException(string.Format(
                    "The value '{0}' of {1} is not a positive number", value, option));

            return result;
        }
    }
}
