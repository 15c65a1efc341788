/*
 * Builds UTC DateTime values by adding seconds, and optionally nanoseconds, to a fixed 1970 epoch.
 */
using System;

namespace Codice.Client.Common.Fs
{
    /// <summary>
    /// Turns Unix times (seconds since 1970-01-01 UTC) into UTC dates.
    /// </summary>
    public static class UnixDateConverter
    {
        public static DateTime GetUtcDateTimeFromTime(long seconds)
        {
            return UNIX_EPOCH.AddSeconds(seconds);
        }

        public static DateTime GetUtcDateTimeFromTime(long seconds, long nanoseconds)
        {
            // Integer division truncates below the 100-ns tick. For example, 1,999 ns becomes 19
            // ticks, which is 1.9 µs.
            return UNIX_EPOCH.AddSeconds(seconds).AddTicks(nanoseconds / NANOSECONDS_PER_TICK);
        }

        static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        const long NANOSECONDS_PER_TICK = 100;
    }
}
