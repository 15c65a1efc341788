/*
 * Console command that checks its options against a fixed list and builds an IOStatsParameters
 * from the optional server argument and the given flags. It then hands those parameters to
 * IOStatsCmdImpl to run the network and disk tests. Options that only switch a test on are checked
 * for presence, while options with a value go to setters that also receive the option name. It
 * returns 1 after reporting invalid options or a failed network precondition, and 0 once the tests
 * have run.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class IOStatsCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_IOSTATS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_IOSTATS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_IOSTATS");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;
            string[] validOptions = new string[] {
                "--serverUploadTest",
                "--serverDownloadTest",
                "--diskTest",
                "--systemNetworkUsage",
                "--systemDiskUsage",
                "--packetDataSize",
                "--netTotalMB",
                "--diskDataSize",
                "--networkIterations",
                "--diskTestPath",
                "--systemDisplayTime",
                "--systemDisplayTimeInterval"};

            string errorMessage;
            // Any option outside validOptions stops the command with exit code 1 before any
            // argument is read.
            if (!CheckCommandOptions.Check(cla, validOptions, out errorMessage))
            {
                cmdNotifier.NotifyError(errorMessage);
                return 1;
            }

            // The first positional argument is the server; without it the client configuration's
            // default server is used.
            string server = cla.ReadArgument();
            if (server == null)
            {
                server = ClientConfig.Get().GetDefaultServer();
            }
            IOStatsParameters parameters = new IOStatsParameters(server);

            if (cla["--serverUploadTest"] != null)
                parameters.PerformNetworkUpload = true;

            if (cla["--serverDownloadTest"] != null)
                parameters.PerformNetworkDownload = true;

            if (cla["--diskTest"] != null)
                parameters.PerformDiskTest = true;

            if (cla["--packetDataSize"] != null)
                parameters.SetPacketSize("--packetDataSize", cla["--packetDataSize"]);

            if (cla["--netTotalMB"] != null)
                parameters.SetNetDataSize("--netTotalMB", cla["--netTotalMB"]);

            if (cla["--diskDataSize"] != null)
                parameters.SetDiskDataSize("--diskDataSize", cla["--diskDataSize"]);

            if (cla["--networkIterations"] != null)
                parameters.SetNetworkTestIterations("--networkIterations", cla["--networkIterations"]);

            if (cla["--diskTestPath"] != null)
                parameters.DiskTestPath = cla["--diskTestPath"];

            if (cla["--systemNetworkUsage"] != null)
                parameters.SystemNetworkUsage = true;

            if (cla["--systemDiskUsage"] != null)
                parameters.SystemDiskUsage = true;

            if (cla["--systemDisplayTime"] != null)
                parameters.SetSystemDisplayTime("--systemDisplayTime", cla["--systemDisplayTime"]);

            if (cla["--systemDisplayTimeInterval"] != null)
                parameters.SetSystemDisplayTimeInterval("--systemDisplayTimeInterval", cla["--systemDisplayTimeInterval"]);

            // When HasTestsToExecute reports nothing to run, the disk, upload and download tests
            // are all switched on.
            if (!parameters.HasTestsToExecute())
            {
                parameters.PerformDiskTest = true;
                parameters.PerformNetworkUpload = true;
                parameters.PerformNetworkDownload = true;
            }

            // Runs after the defaults above, so a run that only got the default tests can also
            // stop here with exit code 1.
            if (parameters.HasNetworkTestsToExecute()
                && !parameters.CanExecuteNetworkTests())
            {
                cmdNotifier.NotifyError("No repository server was specified.");
                return 1;
            }

            IOStatsCmdImpl cmd = new IOStatsCmdImpl(cmdNotifier, parameters);
            cmd.PerformTests();

            return 0;
        }
    }
}
