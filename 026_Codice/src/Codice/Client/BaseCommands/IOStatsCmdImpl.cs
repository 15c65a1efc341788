/*
 * PerformTests runs each enabled test in a fixed order: upload, download, disk, then system usage.
 * Each test is wrapped by Run, so a failure is reported and the next test still runs. Both network
 * tests share NetworkTest, which times the transfers of each iteration. All timings go through
 * PrintSpeed, so every result line has the same format. The only state is the parameters given to
 * the constructor.
 */
using System;
using System.Diagnostics;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Runs the tests the parameters ask for: network upload and download through the server's
    /// benchmark calls, a disk write/read test, and the system disk and network usage.
    /// The benchmark calls take whole megabytes, so the packet size in KB is rounded up to MB.
    /// </summary>
    public class IOStatsCmdImpl : CmdImpl
    {
        public IOStatsCmdImpl(ICmdNotifier notifier, IOStatsParameters parameters) : base(notifier)
        {
            mParameters = parameters;
        }

        public void PerformTests()
        {
            if (mParameters.PerformNetworkUpload)
                Run("Network upload test", NetworkUploadTest);

            if (mParameters.PerformNetworkDownload)
                Run("Network download test", NetworkDownloadTest);

            if (mParameters.PerformDiskTest)
                Run("Disk test", DiskTest);

            // Runs once if either usage flag is set; SystemPerformanceStation receives the whole
            // parameters and the notifier.
            if (mParameters.SystemDiskUsage || mParameters.SystemNetworkUsage)
                Run("System usage", new SystemPerformanceStation(mParameters, mCmdNotifier).PerformTest);
        }

        /// <summary>
        /// Prints the title, then runs the test. Any exception becomes an error line prefixed with
        /// the same title, so one failing test doesn't stop the ones after it.
        /// </summary>
        void Run(string title, Action test)
        {
            NotifyMessage(title);
            try
            {
                test();
            }
            catch (Exception e)
            {
                mCmdNotifier.NotifyError(string.Format("{0}: {1}", title, e.Message));
            }
        }

        /// <summary>
        /// The info handler and packet are got once, before timing starts, and the same packet
        /// object is sent on every transfer, so only the benchmark calls are timed.
        /// </summary>
        void NetworkUploadTest()
        {
            IInfoHandler infoHandler = CmConnection.Get().GetInfoHandler(mParameters.Server);
            DataPacket packet = DataPacket.GetIOStatsDataPacket(GetPacketSizeMBytes());

            NetworkTest(() => infoHandler.NetworkBenchmarkUpload(packet));
        }

        /// <summary>
        /// Only the size in MB goes to the server; the download call is repeated with that size
        /// once per packet.
        /// </summary>
        void NetworkDownloadTest()
        {
            IInfoHandler infoHandler = CmConnection.Get().GetInfoHandler(mParameters.Server);
            int packetSizeMBytes = GetPacketSizeMBytes();

            NetworkTest(() => infoHandler.NetworkBenchmarkDownload(packetSizeMBytes));
        }

        void NetworkTest(Action transferPacket)
        {
            int packetSizeMBytes = GetPacketSizeMBytes();
            // Counts whole packets only. With 10 MB of data and 2 MB packets that is 5 transfers;
            // 9 MB gives 4, so 8 MB is reported. Less data than one packet still sends one.
            int packets = Math.Max(1, mParameters.NetDataSizeMBytes / packetSizeMBytes);

            // Each iteration is timed and printed on its own; with zero or fewer iterations
            // nothing is sent or printed.
            for (int i = 1; i <= mParameters.NetworkTestIterations; i++)
            {
                Stopwatch watch = Stopwatch.StartNew();
                for (int p = 0; p < packets; p++)
                    transferPacket();
                watch.Stop();

                PrintSpeed(string.Format("\tIteration {0}", i),
                    (long)packets * packetSizeMBytes, watch.ElapsedMilliseconds);
            }
        }

        void DiskTest()
        {
            // An empty or missing path falls back to the system temp directory.
            string dir = string.IsNullOrEmpty(mParameters.DiskTestPath) ?
                Path.GetTempPath() : mParameters.DiskTestPath;
            string file = Path.Combine(dir, Path.GetRandomFileName());
            // One buffer is written sizeMBytes times, and each write counts as one MB in the
            // printed result; the same array is then reused as the read buffer.
            byte[] block = DataPacket.GetIOStatsDataPacket(1).GetBuffer();
            int sizeMBytes = mParameters.DiskDataSizeMBytes;

            try
            {
                // Timing starts before the file is created, so opening, writing, flushing and
                // closing all count toward the write time.
                Stopwatch watch = Stopwatch.StartNew();
                using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    for (int i = 0; i < sizeMBytes; i++)
                        stream.Write(block, 0, block.Length);
                    // Flush(true) pushes the data through the operating system's buffers to disk,
                    // so the write time isn't only a copy into memory.
                    stream.Flush(true);
                }
                PrintSpeed("\tWrite", sizeMBytes, watch.ElapsedMilliseconds);

                watch = Stopwatch.StartNew();
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    // Reads until end of file; the bytes read are discarded, since only the time
                    // matters.
                    while (stream.Read(block, 0, block.Length) > 0) { }
                }
                PrintSpeed("\tRead", sizeMBytes, watch.ElapsedMilliseconds);
            }
            finally
            {
                // The test file is removed whether or not writing or reading failed.
                File.Delete(file);
            }
        }

        int GetPacketSizeMBytes()
        {
            // Rounds KB up to whole MB: 1500 KB gives (1500 + 1023) / 1024 = 2, and 1024 KB gives
            // 1. 0 KB gives 0, which Max raises to 1.
            return Math.Max(1, (mParameters.PacketSizeKBytes + 1023) / 1024);
        }

        void PrintSpeed(string label, long mbytes, long elapsedMs)
        {
            // Elapsed time is raised to at least 1 ms only for the division, so a 0 ms run doesn't
            // divide by zero; the printed ms stays as measured. Example: 100 MB in 2000 ms prints
            // 50.00 MB/s and 400.00 Mbps.
            double seconds = Math.Max(elapsedMs, 1) / 1000.0;
            NotifyMessage(string.Format("{0}: {1} MB in {2} ms = {3:0.00} MB/s ({4:0.00} Mbps)",
                label, mbytes, elapsedMs, mbytes / seconds, mbytes * 8 / seconds));
        }

        readonly IOStatsParameters mParameters;
    }
}
