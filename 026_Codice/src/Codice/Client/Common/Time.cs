/*
 * Turns the span between two instants into a localized relative phrase such as minutes, hours,
 * days, months or years ago. The single-argument overloads measure against DateTime.Now. Units are
 * tried from largest to smallest, and each count is rounded with Math.Round before it is compared.
 */
using System;
using System.Runtime.CompilerServices;

namespace Codice.Client.Common
{
    public class Time
    {
        public static string GetTimeAgoString(DateTime startingAt)
        {
            return GetTimeAgoString(startingAt, DateTime.Now);
        }

        public static string GetLongTimeAgoString(DateTime startingAt)
        {
            return GetLongTimeAgoString(startingAt, DateTime.Now);
        }

        /// <summary>
        /// Spans that round to under 30 days use the short form; longer spans never yield a date.
        /// Years are tried first. For example, 400 days rounds to 1 year and 600 days to 2 years,
        /// while 182 days rounds to 0 years and then to 6 months. Exactly 30 days gives 0 years and
        /// then one month.
        /// </summary>
        public static string GetLongTimeAgoString(DateTime startingAt, DateTime now)
        {
            TimeSpan span = now - startingAt;
            double dayCount = Math.Round(span.TotalDays);

            // < 30
            if (dayCount < 30)
            {
                return GetTimeAgoString(startingAt, now);
            }

            // >= 30
            double yearCount = Math.Round(span.TotalDays / 365.0);

            if (yearCount == 1)
            {
                return ClientCommonLocalization.GetString(
                    ClientCommonLocalization.Name.OneYearAgo);
            }
            if (yearCount > 1)
            {
                return string.Format(ClientCommonLocalization.GetString(
                    ClientCommonLocalization.Name.YearsAgo), yearCount);
            }

            double monthCount = Math.Round(span.TotalDays / 30.0);

            if (monthCount == 1)
            {
                return ClientCommonLocalization.GetString(
                    ClientCommonLocalization.Name.OneMonthAgo);
            }

            return string.Format(ClientCommonLocalization.GetString(
                ClientCommonLocalization.Name.MonthsAgo), monthCount);
        }

        /// <summary>
        /// Rounded days over 30 give the short date instead of a phrase. Rounding matters: 20 hours
        /// (0.83 days) already reads as one day ago, 36 hours (1.5 days) as 2 days ago, and 11
        /// hours rounds to 0 days and reads as 11 hours. Midpoints round to even, so 12 hours gives
        /// 0 days.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTimeAgoString(DateTime startingAt, DateTime now)
        {
            TimeSpan span = now - startingAt;
            double dayCount = Math.Round(span.TotalDays);
            if (dayCount > 30)
                return startingAt.ToShortDateString();
            if (dayCount > 1)
                return string.Format(
                    ClientCommonLocalization.GetString(ClientCommonLocalization.Name.DaysAgo),
                    dayCount);
            if (dayCount == 1)
                return ClientCommonLocalization.GetString(
                    ClientCommonLocalization.Name.OneDayAgo);

            double hourCount = Math.Round(span.TotalHours);
            if (hourCount > 1)
                return string.Format(
                    ClientCommonLocalization.GetString(ClientCommonLocalization.Name.HoursAgo),
                    hourCount);
            if (hourCount == 1)
                return ClientCommonLocalization.GetString(
                    ClientCommonLocalization.Name.OneHourAgo);

            double minCount = Math.Round(span.TotalMinutes);
            if (minCount > 1)
                return string.Format(
                    ClientCommonLocalization.GetString(ClientCommonLocalization.Name.MinutesAgo),
                    minCount);
            if (minCount == 1)
                return ClientCommonLocalization.GetString(
                    ClientCommonLocalization.Name.OneMinuteAgo);

            // Ten seconds or less reads as just now. So does a future instant, whose negative
            // counts match no branch. For example, 30 seconds is 0.5 minutes, which rounds to 0,
            // so it shows 30 seconds.
            double secCount = Math.Round(span.TotalSeconds);
            if (secCount > 10)
                return string.Format(
                    ClientCommonLocalization.GetString(ClientCommonLocalization.Name.SecondsAgo),
                    secCount);

            return ClientCommonLocalization.GetString(ClientCommonLocalization.Name.JustNow);
        }
    }
}
