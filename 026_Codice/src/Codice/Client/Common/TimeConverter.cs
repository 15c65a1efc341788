/*
 * Formats a millisecond duration as a whole number of seconds, minutes or hours, followed by a
 * localized unit name. Each enum value is also the number of seconds in its unit, so one integer
 * division converts the amount.
 */
namespace Codice.Client.Common
{
    public static class TimeConverter
    {
        /// <summary>
        /// Integer division truncates at each step. For example, 125000 gives 125 seconds, which
        /// falls in the minutes range and shows as 2 minutes; 3599999 gives 3599 seconds, shown as
        /// 59 minutes.
        /// </summary>
        public static string ConvertToTimeString(long ticks)
        {
            long seconds = ticks / kMillisecondsToSeconds;

            EnumTimeUnit unit = GetSuitableUnit(seconds);
            return string.Format("{0} {1}", ConvertToSize(seconds, unit),
                GetUnitString(unit));
        }

        static long ConvertToSize(long seconds, EnumTimeUnit unit)
        {
            return seconds / (int)unit;
        }

        static string GetUnitString(EnumTimeUnit unit)
        {
            switch (unit)
            {
                case EnumTimeUnit.Seconds:
                    return ClientCommonLocalization.GetString(
                        ClientCommonLocalization.Name.Seconds);
                case EnumTimeUnit.Minutes:
                    return ClientCommonLocalization.GetString(
                        ClientCommonLocalization.Name.Minutes);
                case EnumTimeUnit.Hours:
                    return ClientCommonLocalization.GetString(
                        ClientCommonLocalization.Name.Hours);
            }

            return string.Empty;
        }

        /// <summary>
        /// Under 60 seconds uses seconds and under 3600 uses minutes; anything else, negative
        /// values included, falls through to hours.
        /// </summary>
        static EnumTimeUnit GetSuitableUnit(long seconds)
        {
            if (seconds >= 0 && seconds < kSecondsPerMinute)
                return EnumTimeUnit.Seconds;

            if (seconds >= kSecondsPerMinute && seconds < kSecondsPerHour)
                return EnumTimeUnit.Minutes;

            return EnumTimeUnit.Hours;
        }

        enum EnumTimeUnit
        {
            Seconds = 1,
            Minutes = 60,
            Hours = 3600,
        };

        const long kMillisecondsToSeconds = 1000;
        const long kSecondsPerMinute = 60;
        const long kSecondsPerHour = 3600;
    }
}
