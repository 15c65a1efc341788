/*
 * Samples Windows performance counters for physical-disk read/write and network-interface
 * sent/received byte rates, printing each sample and then per-counter averages through the
 * notifier. The constructor finds every instance of the enabled categories and gives each one two
 * counters, kept in a dictionary keyed by instance name, with separate ordered name lists for
 * disks and networks. PerformTest discards one warm-up reading, then prints disks followed by
 * networks once per interval. Each value goes into a SystemStationRecorder whose sums drive the
 * final averages. Every printed value shows the truncated raw bytes per second plus its megabyte
 * form from IOStatsUtils.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    internal class SystemPerformanceStation
    {
        internal SystemPerformanceStation(IOStatsParameters parameters, ICmdNotifier notifier)
        {
            mNotifier = notifier;
            mParameters = parameters;
            mRegistry = new SystemStationRecorder();

            // Network counters are set up whenever they are requested; disk counters also require
            // not running under Mono.
            if (mParameters.SystemNetworkUsage)
                InitNetworkCounters();

            if (!mParameters.IsRunningUnderMono)
            {
                if (mParameters.SystemDiskUsage)
                    InitDiskCounters();
            }
        }

        void InitNetworkCounters()
        {
            PerformanceCounterCategory category = new PerformanceCounterCategory(
                NetworkInterfaceCategoryName);

            // One pair of counters is built for each instance the category reports at construction
            // time; interfaces or disks that appear later are not sampled.
            string[] instanceNames = category.GetInstanceNames();

            foreach (string name in instanceNames)
                AddNetworkCounters(name);
        }

        void InitDiskCounters()
        {
            PerformanceCounterCategory category = new PerformanceCounterCategory(
                PhysicalDiskCategoryName);

            string[] instanceNames = category.GetInstanceNames();

            foreach (string name in instanceNames)
                AddDiskCounters(name);
        }

        void AddNetworkCounters(string instanceName)
        {
            mNetworkInstances.Add(instanceName);

            // A list is created only for a new instance name, so the two counters are appended to
            // any list already stored under that name.
            if (!mCountersPerInstance.ContainsKey(instanceName))
                mCountersPerInstance.Add(
                    instanceName, new List<PerformanceCounter>());

            PerformanceCounter sent = CreateCounter(
                NetworkInterfaceCategoryName,
                NetworkBytesSentCounterName,
                instanceName);

            PerformanceCounter received = CreateCounter(
                NetworkInterfaceCategoryName,
                NetworkBytesReceivedCounterName,
                instanceName);

            mCountersPerInstance[instanceName].Add(sent);
            mCountersPerInstance[instanceName].Add(received);
        }

        void AddDiskCounters(string instanceName)
        {
            mDiskInstances.Add(instanceName);

            if (!mCountersPerInstance.ContainsKey(instanceName))
                mCountersPerInstance.Add(
                    instanceName, new List<PerformanceCounter>());

            PerformanceCounter read = CreateCounter(
                PhysicalDiskCategoryName,
                DiskReadCounterName,
                instanceName);

            PerformanceCounter write = CreateCounter(
                PhysicalDiskCategoryName,
                DiskWriteCounterName,
                instanceName);

            mCountersPerInstance[instanceName].Add(read);
            mCountersPerInstance[instanceName].Add(write);
        }

        PerformanceCounter CreateCounter(
            string categoryName,
            string counterName,
            string instanceName)
        {
            return new PerformanceCounter()
            {
                CategoryName = categoryName,
                CounterName = counterName,
                InstanceName = instanceName
            };
        }

        /// <summary>
        /// Prints one sample round, disk instances first and then network instances, with a blank
        /// line after each group even when the group printed nothing.
        /// </summary>
        public void PrintAndRecordAllSamples()
        {
            PrintAndRecordDiskCounters();
            mNotifier.NotifyMessage(string.Empty);
            PrintAndRecordNetworkCounters();
            mNotifier.NotifyMessage(string.Empty);
        }

        void PrintAndRecordNetworkCounters()
        {
            if (mNetworkInstances == null || mNetworkInstances.Count == 0)
                return;

            mNotifier.NotifyMessage("Network interface(s) stats:");

            foreach (string instance in mNetworkInstances)
            {
                PrintAndRecordCounterStats(instance);
            }
        }

        void PrintAndRecordDiskCounters()
        {
            if (mDiskInstances == null || mDiskInstances.Count == 0)
                return;

            mNotifier.NotifyMessage("Physical disk(s) stats:");

            foreach (string instance in mDiskInstances)
            {
                PrintAndRecordCounterStats(instance);
            }
        }

        void PrintAndRecordCounterStats(string instanceName)
        {
            List<string> stats = RecordCounterStats(instanceName);
            foreach (string entry in stats)
                mNotifier.NotifyMessage(entry);
        }

        /// <summary>
        /// Reads each counter of the instance once, records the reading, and returns the lines to
        /// print: a name header, one formatted line per counter and a trailing blank line.
        /// </summary>
        List<string> RecordCounterStats(string instanceName)
        {
            List<string> recordedStats = new List<string>();
            List<PerformanceCounter> counters = mCountersPerInstance[instanceName];

            if (instanceName == null || counters.Count == 0)
                return recordedStats;

            recordedStats.Add(string.Format("\tName: {0}", instanceName));

            foreach (PerformanceCounter counter in counters)
            {
                // NextValue reports the rate since this counter's previous call, so the spacing
                // between calls sets the measured window; the recorder truncates it, e.g. 2048.7
                // becomes "2048", which shows as "0.00 MB/sec.".
                string counterValue = counter.NextValue().ToString();
                string strValueToPrint = mRegistry.RecordSample(counter, counterValue);
                string valueInMBytesHumanReadable =
                    IOStatsUtils.ConvertToMBytesHumanReadable(strValueToPrint);

                // The counter name and the raw value are each left-aligned in 20-character
                // columns, followed by the megabyte text.
                recordedStats.Add(string.Format(
                    mCounterFormat,
                    counter.CounterName,
                    strValueToPrint,
                    valueInMBytesHumanReadable));
            }

            recordedStats.Add(string.Empty);

            return recordedStats;
        }

        public void PerformTest()
        {
            if (!HasCountersInitialized())
                return;

            // Integer division gives the number of rounds, e.g. 10 seconds at a 3-second interval
            // yields 3 rounds. The interval must be nonzero. A duration shorter than the interval
            // yields no rounds, so only the average headers and empty values print.
            int totalSamples = mParameters.SystemUsageDisplayTimeInSeconds
                / mParameters.SystemUsageDisplayTimeIntervalInSeconds;

            ConsumeFirstCounter();

            for (int i = 0; i < totalSamples; i++)
            {
                PrintAndRecordAllSamples();
                // The sleep also follows the last round, so the averages appear after about
                // totalSamples × interval seconds.
                Thread.Sleep(mParameters.SystemUsageDisplayTimeIntervalInSeconds * 1000);
            }

            PrintAverages();
        }

        /// <summary>
        /// The first NextValue of a rate counter has no earlier reading to compare with and reports
        /// zero, so one pass is read and discarded. Clearing the recorder afterwards keeps that
        /// value out of every average, while the counters keep their baseline reading.
        /// </summary>
        void ConsumeFirstCounter()
        {
            foreach (string instance in mDiskInstances)
            {
                RecordCounterStats(instance);
            }

            foreach (string instance in mNetworkInstances)
            {
                RecordCounterStats(instance);
            }

            //make sure we are not taking into account the first value!
            mRegistry.Reset();
        }

        /// <summary>
        /// True once any instance of either category was registered; with none, PerformTest prints
        /// nothing.
        /// </summary>
        bool HasCountersInitialized()
        {
            return mCountersPerInstance != null && mCountersPerInstance.Count != 0;
        }

        void PrintAverages()
        {
            PrintAverageDiskValues();
            PrintAverageNetworkValues();
        }

        void PrintAverageDiskValues()
        {
            if (mDiskInstances == null || mDiskInstances.Count == 0)
                return;

            mNotifier.NotifyMessage("Average physical disk(s) stats:");

            foreach (string instance in mDiskInstances)
            {
                PrintAverageCounterStats(instance);
            }
        }

        void PrintAverageNetworkValues()
        {
            if (mNetworkInstances == null || mNetworkInstances.Count == 0)
                return;

            mNotifier.NotifyMessage("Average network interface(s) stats:");

            foreach (string instance in mNetworkInstances)
            {
                PrintAverageCounterStats(instance);
            }
        }

        /// <summary>
        /// Prints the recorder's average for each counter; a counter with no recorded samples gets
        /// an empty average, which also leaves the megabyte column empty.
        /// </summary>
        void PrintAverageCounterStats(string instanceName)
        {
            List<PerformanceCounter> counters = mCountersPerInstance[instanceName];

            if (counters == null || counters.Count == 0)
                return;

            mNotifier.NotifyMessage(string.Format("\tName: {0}", instanceName));

            foreach (PerformanceCounter counter in counters)
            {
                string averageValue = mRegistry.GetAverageValue(counter);
                string valueInMBytesHumanReadable =
                    IOStatsUtils.ConvertToMBytesHumanReadable(averageValue);

                mNotifier.NotifyMessage(string.Format(
                    mCounterFormat,
                    counter.CounterName,
                    averageValue,
                    valueInMBytesHumanReadable));
            }

            mNotifier.NotifyMessage(string.Empty);
        }

        const string PhysicalDiskCategoryName = "PhysicalDisk";
        const string NetworkInterfaceCategoryName = "Network Interface";

        const string DiskReadCounterName = "Disk Read Bytes/sec";
        const string DiskWriteCounterName = "Disk Write Bytes/sec";
        const string NetworkBytesSentCounterName = "Bytes Sent/sec";
        const string NetworkBytesReceivedCounterName = "Bytes Received/sec";

        IOStatsParameters mParameters;

        ICmdNotifier mNotifier;

        SystemStationRecorder mRegistry;

        /// <summary>
        /// The order in which instance names are registered fixes the print order and decides which
        /// heading an instance appears under.
        /// </summary>
        List<string> mNetworkInstances = new List<string>();
        List<string> mDiskInstances = new List<string>();

        /// <summary>
        /// Shared by disk and network sampling and looked up with the names from the two instance
        /// lists, so every name in those lists has an entry.
        /// </summary>
        Dictionary<string, List<PerformanceCounter>> mCountersPerInstance = new Dictionary<string, List<PerformanceCounter>>();

        string mCounterFormat = "\t\t{0, -20} = {1, -20:0,0.00} {2:0,0.00}";
    }
}
