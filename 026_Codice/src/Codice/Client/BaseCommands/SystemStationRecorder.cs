/*
 * Accumulates per-counter sums and sample counts so that averages can be reported after sampling.
 * RecordSample creates a counter's record on its first sample and returns the value truncated to a
 * whole number; GetAverageValue divides sum by count, and Reset discards every record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Codice.Client.BaseCommands
{
    internal class SystemStationRecorder
    {
        internal string RecordSample(PerformanceCounter counter, string value)
        {
            if (counter == null || value == null)
                return string.Empty;

            string parsedValue = value;

            // Counters are keyed by object reference, so each PerformanceCounter instance keeps
            // its own record.
            if (!mRecords.ContainsKey(counter))
                mRecords.Add(counter, new CounterRecord());

            mRecords[counter].UpdateRecord(value, out parsedValue);

            return parsedValue;
        }

        internal string GetAverageValue(PerformanceCounter entry)
        {
            if (!mRecords.ContainsKey(entry))
                return string.Empty;

            long averageValue = 0;

            try
            {
                CounterRecord record = mRecords[entry];
                // Integer division truncates, e.g. a sum of 10 over 3 samples gives "3"; a record
                // with no parsed samples divides by zero and yields an empty string.
                averageValue = record.CurrentSum / record.NumOfSamples;
            }
            catch
            {
                return string.Empty;
            }

            return averageValue.ToString();
        }

        internal PerformanceCounter[] GetRegisteredCounterEntries()
        {
            PerformanceCounter[] entries = new PerformanceCounter[mRecords.Keys.Count];
            mRecords.Keys.CopyTo(entries, 0);
            return entries;
        }

        internal void Reset()
        {
            mRecords.Clear();
        }

        Dictionary<PerformanceCounter, CounterRecord> mRecords =
            new Dictionary<PerformanceCounter, CounterRecord>();
    }

    internal class CounterRecord
    {
        internal void UpdateRecord(string strValue, out string parsedValue)
        {
            /* update dinamically the record state to allow more complex result calculations*/
            parsedValue = strValue;

            float fvalueCounterSample = 0;

            // Unparsable text leaves the sum and count unchanged and is returned as given.
            if (!float.TryParse(strValue, out fvalueCounterSample))
                return;

            // The cast truncates toward zero, so 1234.9 adds 1234.
            long valueCounterSample = (long)fvalueCounterSample;
            CurrentSum += valueCounterSample;
            NumOfSamples++;

            parsedValue = valueCounterSample.ToString();
        }

        internal long CurrentSum = 0;
        internal int NumOfSamples = 0;
    }
}
