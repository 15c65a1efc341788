/*
 * Keeps timing figures for a status operation. Start stores a start tick supplied by the caller.
 * Stop stores Environment.TickCount, and GetTotalTime returns the difference, so the start value
 * must be on the same TickCount scale. The public fields are counters that callers fill in
 * themselves, and Reset zeroes most of them but leaves the start and stop ticks as they are.
 */
using System;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Utils;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    public class GetStatusTimer
    {
        public void Start(long startTime)
        {
            mStartTime = startTime;
        }

        public void Stop()
        {
            mStopTime = Environment.TickCount;
        }

        public long GetTotalTime()
        {
            // Example: Start(1000) followed by Stop at tick 1450 gives 450. If Stop was never
            // called, mStopTime is still 0 and the result is negative.
            return mStopTime - mStartTime;
        }

        public void Reset()
        {
            beforeRecurseTime = 0;
            pathResolverTime = 0;
            getWorkspaceInfoTime = 0;
            getWorkspaceTreeTime = 0;
            displayObjectsTime = 0;
            fsNodesTime = 0;
            isSameFileCheck = 0;
            checkChangedTime = 0;
            checkExcludedTime = 0;
            getStatusRecursive = 0;
            pathCombineTime = 0;
        }

        long mStartTime = 0;
        long mStopTime = 0;
        public long beforeRecurseTime = 0;
        public long pathResolverTime = 0;
        public long getWorkspaceInfoTime = 0;
        public long getWorkspaceTreeTime = 0;
        public long displayObjectsTime = 0;
        public long fsNodesTime = 0;
        public long isSameFileCheck = 0;
        public long checkChangedTime = 0;
        public long checkExcludedTime = 0;
        public long getStatusRecursive = 0;
        public long pathCombineTime = 0;
        public long printMethodTime = 0;
    }
}
