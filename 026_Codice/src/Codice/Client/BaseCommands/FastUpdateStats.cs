using System;
using System.Collections.Generic;
using System.Text;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Times of the stages of a fast update, taken only once Initialize is called; each timer
    /// adds up the milliseconds between its starts and stops.
    /// </summary>
    public class FastUpdateStats
    {
        public enum Timer
        {
            CompileInfo,
            GetCurrentConfiguration,
            GetTargetConfiguration,
            CheckUpdateRequirements,
            CalculateChanges,
            CheckTransformerRestrictions,
            CheckCloakedRestrictions,
            GetExtendedChanges,
            GetBasicChanges,
            CheckChangesRequirements,
            ApplyChanges
        }

        public void Initialize()
        {
            mbEnabled = true;
        }

        public void StartTimer(Timer timer)
        {
            if (!mbEnabled)
                return;

            mStarts[timer] = Environment.TickCount;
        }

        public void StopTimer(Timer timer)
        {
            int start;
            if (!mbEnabled || !mStarts.TryGetValue(timer, out start))
                return;

            mStarts.Remove(timer);

            int total;
            mTotals.TryGetValue(timer, out total);
            mTotals[timer] = total + Environment.TickCount - start;
        }

        /// <summary>
        /// Adds the disk times the client recorded while applying (reads and writes) to the
        /// report.
        /// </summary>
        public void CompileDiskStats()
        {
            if (!mbEnabled)
                return;

            mDiskWriteMs = StatTimer.GetTimer(StatTimer.KnownTimers.timerWrite);
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            foreach (KeyValuePair<Timer, int> total in mTotals)
                result.AppendFormat("{0}: {1} ms{2}", total.Key, total.Value, Environment.NewLine);

            if (mbEnabled)
                result.AppendFormat("Disk write: {0} ms{1}", mDiskWriteMs, Environment.NewLine);

            return result.ToString();
        }

        bool mbEnabled;
        long mDiskWriteMs;
        readonly Dictionary<Timer, int> mStarts = new Dictionary<Timer, int>();
        readonly Dictionary<Timer, int> mTotals = new Dictionary<Timer, int>();
    }
}
