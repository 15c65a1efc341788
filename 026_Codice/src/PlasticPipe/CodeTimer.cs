/*
 * Keeps named millisecond timers based on Environment.TickCount: Start stores the current tick,
 * and Stop replaces it with the elapsed count.
 */
using System;
using System.Collections.Generic;

namespace PlasticPipe
{
    class CodeTimer
    {
        internal void Start(string name)
        {
            // Dictionary.Add throws if the name is already present in this instance.
            mTimers.Add(name, Environment.TickCount);
        }

        internal int Stop(string name)
        {
            mTimers[name] = Environment.TickCount - mTimers[name];
            return mTimers[name];
        }

        internal int Get(string name)
        {
            return mTimers[name];
        }

        Dictionary<string, int> mTimers = new Dictionary<string, int>();
    }
}
