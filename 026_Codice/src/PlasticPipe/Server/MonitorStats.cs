/*
 * Keeps rolling totals of server method calls over the last minute and the last hour, so a monitor
 * can read recent load. Add files each finished call into several Track windows: by one of four
 * call categories (call count, processing time and network time) and by the individual method
 * (call count and processing time). Each minute window has 60 one-second columns and each hour
 * window has 60 one-minute columns. Every read passes the caller's UTC time, which rotates the
 * windows before totals are read, so old activity drops out even when no calls arrive. Each Track
 * takes its own lock, so Add and the readers may run on different threads.
 */
using System;
using System.Collections.Generic;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.Server
{
    /// <summary>
    /// Callers supply utcNow to every call; the windows only stay correct if these times come from
    /// one clock and do not run backwards.
    /// </summary>
    public class MonitorStats
    {
        /// <summary>
        /// The per-method windows need one row per PlasticMethods value, so they are built here
        /// after the index map exists; the per-category windows need only four rows and are built
        /// in their field initializers.
        /// </summary>
        public MonitorStats()
        {
            mPlasticMethodsIndex = GetPlasticMethodsIndex();

            mLastMinuteCallsPerMethod = new Track(mPlasticMethodsIndex.Count,
                SECONDS_OF_ONE_MINUTE, 
                SameSecond, 
                SecondsBetween);

            mLastMinuteProcTimePerMethod = new Track(mPlasticMethodsIndex.Count,
                SECONDS_OF_ONE_MINUTE,
                SameSecond,
                SecondsBetween);

            mLastHourCallsPerMethod = new Track(mPlasticMethodsIndex.Count,
                MINUTES_OF_ONE_HOUR,
                SameMinute,
                MinutesBetween);

            mLastHourProcTimePerMethod = new Track(mPlasticMethodsIndex.Count,
                MINUTES_OF_ONE_HOUR,
                SameMinute,
                MinutesBetween);
        }

        public void Add(PlasticMethodCall methodCall, int procTimeMsec, int networkTimeMsec, DateTime utcNow)
        {
            // Categories map directly to Track rows: GetData is row 0, InsertData 1, LoadTree 2
            // and everything else 3.
            CallType callType = GetCallType(methodCall.Name);

            int callTypeAsInt = (int)callType;

            // Every call goes into all six category windows, whether or not its method has a
            // per-method row.
            mLastMinuteCalls.Operation(utcNow, callTypeAsInt, 1);
            mLastMinuteProcTime.Operation(utcNow, callTypeAsInt, procTimeMsec);
            mLastHourCalls.Operation(utcNow, callTypeAsInt, 1);
            mLastHourProcTime.Operation(utcNow, callTypeAsInt, procTimeMsec);
            mLastMinuteNetworkTime.Operation(utcNow, callTypeAsInt, networkTimeMsec);
            mLastHourNetworkTime.Operation(utcNow, callTypeAsInt, networkTimeMsec);

            int plasticMethodsIndex;

            // The index holds every defined PlasticMethods value, so only a name outside the enum
            // skips the per-method windows.
            if (!mPlasticMethodsIndex.TryGetValue(methodCall.Name, out plasticMethodsIndex))
                return;

            mLastMinuteCallsPerMethod.Operation(utcNow, plasticMethodsIndex, 1);
            mLastMinuteProcTimePerMethod.Operation(utcNow, plasticMethodsIndex, procTimeMsec);
            mLastHourCallsPerMethod.Operation(utcNow, plasticMethodsIndex, 1);
            mLastHourProcTimePerMethod.Operation(utcNow, plasticMethodsIndex, procTimeMsec);
        }

        /// <summary>
        /// Combines the last hour of finished calls with the calls still running, each counted with
        /// its time so far up to utcNow.
        /// </summary>
        public Data GetLastHourData(
            List<PlasticMethodCall> runningMethodCalls, DateTime utcNow)
        {
            int[] lastHourCalls = mLastHourCalls.GetTotals(utcNow);
            int[] lastHourProcTime = mLastHourProcTime.GetTotals(utcNow);

            // Rows 0 to 3 follow the CallType values, so these reads depend on that enum keeping
            // its numbering.
            int getDataCalls = lastHourCalls[0];
            long getDataTotalTime = lastHourProcTime[0];

            int insertDataCalls = lastHourCalls[1];
            long insertDataTotalTime = lastHourProcTime[1];

            int loadTreeCalls = lastHourCalls[2];
            long loadTreeTotalTime = lastHourProcTime[2];

            int otherCalls = lastHourCalls[3];
            long otherTotalTime = lastHourProcTime[3];

            // Each running call lands in exactly one category; the first matching check wins and
            // the rest fall into the Other bucket.
            foreach (PlasticMethodCall methodCall in runningMethodCalls)
            {
                if (IsGetDataCall(methodCall.Name))
                {
                    getDataTotalTime += GetTime(methodCall, utcNow);
                    getDataCalls++;
                    continue;
                }

                if (IsInsertDataCall(methodCall.Name))
                {
                    insertDataTotalTime += GetTime(methodCall, utcNow);
                    insertDataCalls++;
                    continue;
                }

                if (IsLoadTreeCall(methodCall.Name))
                {
                    loadTreeTotalTime += GetTime(methodCall, utcNow);
                    loadTreeCalls++;
                    continue;
                }

                otherTotalTime += GetTime(methodCall, utcNow);
                otherCalls++;
            }

            // From here on the Other figures hold the total for all four categories, which is what
            // Data reports as RequestCalls and RequestAvgTime.
            otherTotalTime += getDataTotalTime + insertDataTotalTime + loadTreeTotalTime;
            otherCalls += getDataCalls + insertDataCalls + loadTreeCalls;

            // LoadIndex is total processing milliseconds divided by the milliseconds in an hour;
            // for example 1,800,000 ms of work in the hour gives 0.5.
            return new Data(
                GetAvgTime(otherTotalTime, otherCalls),
                otherCalls,

                GetAvgTime(getDataTotalTime, getDataCalls),
                getDataCalls,

                GetAvgTime(insertDataTotalTime, insertDataCalls),
                insertDataCalls,

                GetAvgTime(loadTreeTotalTime, loadTreeCalls),
                loadTreeCalls,

                otherTotalTime / (double)MillisecondsInAnHour);
        }

        /// <summary>
        /// Each figure sums all four category rows of its window, so these are totals across every
        /// kind of call.
        /// </summary>
        public CurrentData GetCurrentData(DateTime utcNow)
        {
            return new CurrentData()
            {
                LastHourRequestCount = mLastHourCalls.GetTotal(utcNow),
                LastMinuteRequestCount = mLastMinuteCalls.GetTotal(utcNow),
                LastHourProcTime = mLastHourProcTime.GetTotal(utcNow),
                LastMinuteProcTime = mLastMinuteProcTime.GetTotal(utcNow),
                LastHourNetworkTime = mLastHourNetworkTime.GetTotal(utcNow),
                LastMinuteNetworkTime = mLastMinuteNetworkTime.GetTotal(utcNow)
            };
        }

        /// <summary>
        /// Builds one entry for each row of the per-method windows, with call counts, processing
        /// times and average time per call for the last hour and the last minute.
        /// </summary>
        public MethodList GetMethodList(DateTime utcNow)
        {
            int[] lastHourCalls = mLastHourCallsPerMethod.GetTotals(utcNow);
            int[] lastMinCalls = mLastMinuteCallsPerMethod.GetTotals(utcNow);
            int[] lastHourProcTime = mLastHourProcTimePerMethod.GetTotals(utcNow);
            int[] lastMinProcTime = mLastMinuteProcTimePerMethod.GetTotals(utcNow);

            MethodList result = new MethodList();
            result.Items = new List<MethodInfo>(lastHourCalls.Length);

            for (int ii = 0; ii < lastHourCalls.Length; ii++)
            {
                // The row position is cast straight to a PlasticMethods value, and positions that
                // are not defined values are skipped.
                PlasticMethods plasticMethod = (PlasticMethods)(ushort)ii;

                if (!Enum.IsDefined(typeof(PlasticMethods), plasticMethod))
                    continue;

                MethodInfo info = new MethodInfo();

                info.MethodName = plasticMethod;

                info.LastHourRequestCount = lastHourCalls[ii];
                info.LastMinRequestCount = lastMinCalls[ii];

                info.LastHourProcessTimeMsec = lastHourProcTime[ii];
                info.LastMinProcessTimeMsec = lastMinProcTime[ii];

                // An average is only computed when there were calls; otherwise it keeps its
                // default of 0.
                if (info.LastHourRequestCount > 0)
                    info.LastHourProcAvg =
                        (double)info.LastHourProcessTimeMsec /
                        (double)info.LastHourRequestCount;

                if (info.LastMinRequestCount > 0)
                    info.LastMinProcAvg =
                        (double)info.LastMinProcessTimeMsec /
                        (double)info.LastMinRequestCount;

                result.Items.Add(info);
            }

            return result;
        }

        /// <summary>
        /// Chooses a category by checking GetData, then InsertData, then LoadTree; a method in none
        /// of these sets is Other.
        /// </summary>
        CallType GetCallType(PlasticMethods methodCallName)
        {
            if (IsGetDataCall(methodCallName))
                return CallType.GetData;

            if (IsInsertDataCall(methodCallName))
                return CallType.InsertData;

            if (IsLoadTreeCall(methodCallName))
                return CallType.LoadTree;

            return CallType.Other;
        }

        static bool IsGetDataCall(PlasticMethods methodCallName)
        {
            return methodCallName == PlasticMethods.GetObjectData ||
                methodCallName == PlasticMethods.GetObjectsData;
        }

        static bool IsInsertDataCall(PlasticMethods methodCallName)
        {
            return methodCallName == PlasticMethods.SetObjectData ||
                methodCallName == PlasticMethods.SetObjectsData ||
                methodCallName == PlasticMethods.ReplicationSetObjectData;
        }

        static bool IsLoadTreeCall(PlasticMethods methodCallName)
        {
            return methodCallName == PlasticMethods.GetChangesetTree ||
                methodCallName == PlasticMethods.GetChangesetCloakedTree ||
                methodCallName == PlasticMethods.GetChangesetTreeForRevision ||
                methodCallName == PlasticMethods.GetChangesetTreeForRevisionByRevSpec ||
                methodCallName == PlasticMethods.GetChangesetCloakedTreeForRevisionByRevSpec ||
                methodCallName == PlasticMethods.GetPartialChangesetTree ||
                methodCallName == PlasticMethods.GetChangesetTreeForVirtualRevision;
        }

        /// <summary>
        /// Converts the elapsed time to whole milliseconds, dropping the fraction; for example 12.9
        /// ms becomes 12.
        /// </summary>
        static int GetTime(PlasticMethodCall methodCall, DateTime endDateUtc)
        {
            return (int)methodCall.GetTime(endDateUtc).TotalMilliseconds;
        }

        /// <summary>
        /// Rounds to the nearest millisecond, so 1000 ms over 3 calls gives 333. With no calls the
        /// total is returned unchanged.
        /// </summary>
        static long GetAvgTime(long totalTime, long callsCount)
        {
            if (callsCount == 0)
                return totalTime;

            return (long)Math.Round(
                (double)totalTime / (double)callsCount);
        }

        /// <summary>
        /// Compares calendar fields down to the second and ignores milliseconds, so 10:00:05.900
        /// and 10:00:05.100 share a column.
        /// </summary>
        static bool SameSecond(DateTime one, DateTime two)
        {
            return one.Year == two.Year && one.Month == two.Month && one.Day == two.Day &&
                one.Hour == two.Hour && one.Minute == two.Minute && one.Second == two.Second;
        }

        /// <summary>
        /// Rounds the real elapsed span rather than counting boundaries crossed, so 10:00:05.9 to
        /// 10:00:06.1 gives 0; ChangeToDifferentTime raises that to 1.
        /// </summary>
        static int SecondsBetween(DateTime one, DateTime two)
        {
            return (int)Math.Round(
                (two - one).TotalSeconds);
        }

        static bool SameMinute(DateTime one, DateTime two)
        {
            return one.Year == two.Year && one.Month == two.Month && one.Day == two.Day &&
                one.Hour == two.Hour && one.Minute == two.Minute;
        }

        static int MinutesBetween(DateTime one, DateTime two)
        {
            return (int)Math.Round(
                (two - one).TotalMinutes);
        }

        /// <summary>
        /// Numbers the values 0, 1, 2 and so on in the order Enum.GetValues returns them, giving
        /// each one a dense row index for the per-method Tracks.
        /// </summary>
        static Dictionary<PlasticMethods, int> GetPlasticMethodsIndex()
        {
            Array enumValues = Enum.GetValues(typeof(PlasticMethods));

            Dictionary<PlasticMethods, int> result =
                new Dictionary<PlasticMethods, int>(enumValues.Length);

            foreach (PlasticMethods plasticMethod in enumValues)
                result[plasticMethod] = result.Count;

            return result;
        }

        /// <summary>
        /// Snapshot returned by GetLastHourData; the Request fields cover all categories combined,
        /// and the average times are in milliseconds.
        /// </summary>
        public class Data
        {
            public readonly long RequestAvgTime;
            public readonly int RequestCalls;

            public readonly long GetDataAvgTime;
            public readonly int GetDataCalls;

            public readonly long InsertDataAvgTime;
            public readonly int InsertDataCalls;

            public readonly long LoadTreeAvgTime;
            public readonly int LoadTreeCalls;

            public readonly double LoadIndex;

            public Data(
                long requestAvgTime,
                int requestCalls,

                long getDataAvgTime,
                int getDataCalls,

                long insertDataAvgTime,
                int insertDataCalls,

                long loadTreeAvgTime,
                int loadTreeCalls,

                double loadIndex)
            {
                RequestAvgTime = requestAvgTime;
                RequestCalls = requestCalls;

                GetDataAvgTime = getDataAvgTime;
                GetDataCalls = getDataCalls;

                InsertDataAvgTime = insertDataAvgTime;
                InsertDataCalls = insertDataCalls;

                LoadTreeAvgTime = loadTreeAvgTime;
                LoadTreeCalls = loadTreeCalls;

                LoadIndex = loadIndex;
            }
        }

        public class CurrentData
        {
            public int LastHourRequestCount;
            public int LastMinuteRequestCount;
            public int LastHourProcTime;
            public int LastMinuteProcTime;
            public int LastHourNetworkTime;
            public int LastMinuteNetworkTime;
        }

        public class MethodList
        {
            public List<MethodInfo> Items;
        }

        public class MethodInfo
        {
            public PlasticMethods MethodName;

            public int LastHourRequestCount;
            public int LastMinRequestCount;

            public int LastHourProcessTimeMsec;
            public int LastMinProcessTimeMsec;

            public double LastHourProcAvg;
            public double LastMinProcAvg;
        }

        /// <summary>
        /// Ring buffer of time columns per row, with a running total per row. A column's amounts
        /// are subtracted from the totals when the ring wraps back onto it, so each total covers at
        /// most the last timeColumns units.
        /// </summary>
        public class Track
        {
            /// <summary>
            /// MinValue means nothing has been recorded yet; the first call to
            /// ChangeToDifferentTime takes its time as the start.
            /// </summary>
            DateTime mPrevTime = DateTime.MinValue;
            int[,] mTrack;
            int[] mTotals;
            /// <summary>
            /// mColumn is the column that receives new amounts. mbFull becomes true once the ring
            /// has wrapped; before that the columns ahead are still empty and need no subtraction.
            /// </summary>
            int mColumn = 0;
            bool mbFull = false;
            Func<DateTime, DateTime, bool> mAreSameTimeFunc;
            Func<DateTime, DateTime, int> mUnitsBetweenFunc;

            public Track(
                int dimensions, 
                int timeColumns, 
                Func<DateTime, DateTime, bool> areSameTimeFunc,
                Func<DateTime, DateTime, int> unitsBetweenFunc)
            {
                mTrack = new int[dimensions, timeColumns];
                mTotals = new int[dimensions];

                mAreSameTimeFunc = areSameTimeFunc;
                mUnitsBetweenFunc = unitsBetweenFunc;
            }

            /// <summary>
            /// operation is the row index and must be below the dimensions given to the
            /// constructor.
            /// </summary>
            public void Operation(DateTime utcNow, int operation, int amount)
            {
                lock (this)
                {
                    ChangeToDifferentTime(utcNow);

                    mTrack[operation, mColumn] += amount;
                    mTotals[operation] += amount;
                }
            }

            /// <summary>
            /// Returns a copy so that callers can read it after the lock is released without seeing
            /// later updates.
            /// </summary>
            internal int[] GetTotals(DateTime utcNow)
            {
                lock (this)
                {
                    ChangeToDifferentTime(utcNow);

                    int[] result = new int[mTotals.Length];
                    Array.Copy(mTotals, result, mTotals.Length);

                    return result;
                }
            }

            public int GetTotal(DateTime utcNow)
            {
                lock (this)
                {
                    ChangeToDifferentTime(utcNow);

                    int totalAmount = 0;

                    for (int ii = 0; ii < mTotals.Length; ii++)
                        totalAmount += mTotals[ii];

                    return totalAmount;
                }
            }

            /// <summary>
            /// Advances the ring to the time unit that holds utcNow and clears the columns it
            /// passes, so they drop out of the totals.
            /// </summary>
            void ChangeToDifferentTime(DateTime utcNow)
            {
                if (mPrevTime == DateTime.MinValue)
                    mPrevTime = utcNow;

                if (mAreSameTimeFunc(mPrevTime, utcNow))
                    return;

                // Example for the hour window: from 10:00:30 to 10:03:10 the rounded gap is 3
                // minutes, so the ring moves three columns; from 10:00:59 to 10:01:01 the gap
                // rounds to 0 and is raised to 1 because the minute changed.
                int timeUnitsBetween = Math.Max(1, mUnitsBetweenFunc(mPrevTime, utcNow));

                // mPrevTime moves to the actual utcNow, not to the start of its unit, so the next
                // gap is measured from this moment.
                mPrevTime = utcNow;

                // After a gap longer than the window, all history is stale. Every column is
                // cleared here, and totals reset fully.
                if (timeUnitsBetween > mTrack.GetLength(1))
                {
                    mColumn = 0;

                    for (int ii = 0; ii < mTrack.GetLength(0); ii++)
                        mTotals[ii] = 0;

                    Array.Clear(mTrack, 0, mTrack.Length);

                    return;
                }

                // Steps one column per elapsed unit; a gap equal to the window length moves
                // through every column and clears each one.
                for (int units = 0; units < timeUnitsBetween; units++)
                {
                    mColumn++;

                    if (mColumn == mTrack.GetLength(1))
                    {
                        mbFull = true;
                        mColumn = 0;
                    }

                    // Before the first wrap, the columns ahead have never been written, so there
                    // is nothing to subtract.
                    if (!mbFull)
                        continue;

                    for (int ii = 0; ii < mTrack.GetLength(0); ii++)
                    {
                        // Takes the expiring column's amounts out of the totals before the column
                        // is reused; a negative total is clamped to zero.
                        mTotals[ii] -= mTrack[ii, mColumn];

                        if (mTotals[ii] < 0)
                            mTotals[ii] = 0;

                        mTrack[ii, mColumn] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// The values are used as Track row indices and as array positions in GetLastHourData, so
        /// they must stay 0 to 3.
        /// </summary>
        enum CallType
        {
            GetData = 0,
            InsertData = 1,
            LoadTree = 2,
            Other = 3
        }

        /// <summary>
        /// Four rows, one per CallType, with 60 one-second columns.
        /// </summary>
        readonly Track mLastMinuteCalls = new Track(
            (int)CallType.Other + 1,
            SECONDS_OF_ONE_MINUTE,
            SameSecond,
            SecondsBetween);

        readonly Track mLastMinuteProcTime = new Track(
            (int)CallType.Other + 1,
            SECONDS_OF_ONE_MINUTE,
            SameSecond,
            SecondsBetween);


        readonly Track mLastMinuteNetworkTime = new Track(
            (int)CallType.Other + 1,
            SECONDS_OF_ONE_MINUTE,
            SameSecond,
            SecondsBetween);

        /// <summary>
        /// Four rows, one per CallType, with 60 one-minute columns.
        /// </summary>
        readonly Track mLastHourCalls = new Track(
            (int)CallType.Other + 1,
            MINUTES_OF_ONE_HOUR,
            SameMinute,
            MinutesBetween);

        readonly Track mLastHourProcTime = new Track(
            (int)CallType.Other + 1,
            MINUTES_OF_ONE_HOUR,
            SameMinute,
            MinutesBetween);

        readonly Track mLastHourNetworkTime = new Track(
            (int)CallType.Other + 1,
            MINUTES_OF_ONE_HOUR,
            SameMinute,
            MinutesBetween);

        /// <summary>
        /// Assigned in the constructor because their row count depends on mPlasticMethodsIndex.
        /// </summary>
        readonly Track mLastMinuteCallsPerMethod;
        readonly Track mLastMinuteProcTimePerMethod;
        readonly Track mLastHourCallsPerMethod;
        readonly Track mLastHourProcTimePerMethod;

        /// <summary>
        /// Maps each method to its row in the per-method Tracks.
        /// </summary>
        readonly Dictionary<PlasticMethods, int> mPlasticMethodsIndex;

        const int MillisecondsInAnHour = 3600000;
        const int SECONDS_OF_ONE_MINUTE = 60;
        const int MINUTES_OF_ONE_HOUR = 60;
    }
}
